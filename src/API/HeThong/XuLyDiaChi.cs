/*
 * Reads an indented text file, resolved against a root folder given at construction, into a tree
 * of DiaChiNhap nodes. It keeps a stack holding the latest node at each depth, so each new line
 * attaches to the node one level above it.
 */
using API.HeThong.IHeThong;
using API.Models.ViewModels.BanHang;

namespace API.HeThong;

// Đọc file địa chỉ: mỗi dòng một tên, thụt lề 2 dấu cách cho mỗi cấp (tỉnh → quận/huyện → xã/phường).
public class XuLyDiaChi : IXuLyDiaChi
{
    private readonly string _thuMucGoc;

    public XuLyDiaChi(string thuMucGoc)
    {
        _thuMucGoc = thuMucGoc;
    }

    public async Task<List<DiaChiNhap>> ParseDiaChiAsync(string path)
    {
        var ketQua = new List<DiaChiNhap>();
        var cap = new List<DiaChiNhap>();
        foreach (var dong in await File.ReadAllLinesAsync(Path.Combine(_thuMucGoc, path)))
        {
            if (string.IsNullOrWhiteSpace(dong)) continue;
            // Depth is the number of leading whitespace characters halved with integer division,
            // so three spaces count as level 1. A line may be at most one level deeper than the
            // line before it, because its parent is taken from the stack.
            int muc = (dong.Length - dong.TrimStart().Length) / 2;
            var diaChi = new DiaChiNhap { Ten = dong.Trim() };
            (muc == 0 ? ketQua : cap[muc - 1].Con).Add(diaChi);
            // Trace for "A", "  B", "    C", "  D": before D the stack is [A,B,C]. D goes under A,
            // then the stack is cut to [A] and becomes [A,D].
            if (cap.Count > muc) cap.RemoveRange(muc, cap.Count - muc);
            cap.Add(diaChi);
        }
        return ketQua;
    }
}
