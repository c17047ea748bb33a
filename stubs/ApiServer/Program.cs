// STAND-IN, not the real back-end: it replaces the shop's API server (its own project, with a database)
// and the VNPay payment gateway, neither of which is part of this program. See KhoApi.cs.
namespace ApiServer;

public static class MayChu
{
    public static void Main(string[] args)
    {
        KhoApi.TaoUngDung(WebApplication.CreateBuilder(args)).Run();
    }
}
