/*
 * Contract for reading a named address file into a tree of DiaChiNhap nodes.
 */
using API.Models.ViewModels.BanHang;

namespace API.HeThong.IHeThong;

public interface IXuLyDiaChi
{
    Task<List<DiaChiNhap>> ParseDiaChiAsync(string path);
}
