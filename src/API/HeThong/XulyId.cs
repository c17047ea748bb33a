/*
 * Empty public class that declares no fields, properties or methods.
 */
namespace API.HeThong;

public class XulyId
{
}
