// STAND-IN for the back-end API server and the VNPay gateway (not the real ones).
// One in-memory list of JSON rows per resource, filled from seed.json at start, served under /api/{res}
// with the read-backs that the Admin's pages rely on. The VNPay stand-in always answers "unpaid"
// unless a test itself sets VnPayDaThanhToan; no setting or start of the program does. Like the real
// gateway, it signs what it sends back with the shop's VnPay:HashSecret.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class KhoApi
{
    public const string DuongDanVnPay = "/vnpay/paymentv2/vpcpay.html";

    private readonly Dictionary<string, List<JsonObject>> _kho = new(StringComparer.OrdinalIgnoreCase);

    // Chỉ test đặt giá trị này.
    public bool VnPayDaThanhToan { get; set; }

    public KhoApi(string seedPath)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        foreach (var (res, rows) in seed)
        {
            _kho[res] = rows!.AsArray().Select(r => r!.AsObject()).ToList();
        }
    }

    public static WebApplication TaoUngDung(WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton(new KhoApi(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var app = builder.Build();
        var kho = app.Services.GetRequiredService<KhoApi>();

        app.MapGet("/api/{res}", (string res) => kho.Doc(res) is { } rows ? Results.Json(rows) : Results.NotFound());
        app.MapGet("/api/{res}/{id}", (string res, string id) => kho.Doc(res, id) is { } row ? Results.Json(row) : Results.NotFound());
        app.MapPost("/api/{res}", (string res, JsonObject body) => kho.Them(res, body) is { } row ? Results.Json(row) : Results.Conflict());
        app.MapPut("/api/{res}", (string res, JsonObject body) => kho.Sua(res, body) ? Results.Ok() : Results.NotFound());
        app.MapDelete("/api/{res}/{id}", (string res, string id) => kho.Xoa(res, id) ? Results.Ok() : Results.NotFound());
        app.MapGet(DuongDanVnPay, (HttpRequest request) => Results.Redirect(kho.TraVeVnPay(request.Query, app.Configuration["VnPay:HashSecret"])));
        return app;
    }

    public List<JsonObject> Doc(string res)
    {
        lock (_kho)
        {
            return _kho.TryGetValue(res, out var rows) ? rows.Select(r => DocRa(res, r)).ToList() : null;
        }
    }

    public JsonObject Doc(string res, string id)
    {
        lock (_kho)
        {
            var row = Tim(res, id);
            return row == null ? null : DocRa(res, row);
        }
    }

    public JsonObject Them(string res, JsonObject body)
    {
        lock (_kho)
        {
            if (!_kho.TryGetValue(res, out var rows)) return null;
            var id = Chuoi(body, "id");
            if (string.IsNullOrEmpty(id) || id == Guid.Empty.ToString()) body["id"] = Guid.NewGuid().ToString();
            else if (Tim(res, id) != null) return null;
            if (res.Equals("HoaDon", StringComparison.OrdinalIgnoreCase) && body["ngayTao"] == null)
                body["ngayTao"] = DateTime.Now;
            rows.Add(body);
            return DocRa(res, body);
        }
    }

    public bool Sua(string res, JsonObject body)
    {
        lock (_kho)
        {
            var row = Tim(res, Chuoi(body, "id"));
            if (row == null) return false;
            var rows = _kho[res];
            rows[rows.IndexOf(row)] = body;
            return true;
        }
    }

    public bool Xoa(string res, string id)
    {
        lock (_kho)
        {
            var row = Tim(res, id);
            return row != null && _kho[res].Remove(row);
        }
    }

    // Cổng VNPay giả: quay về vnp_ReturnUrl, chưa thanh toán (24/02) trừ khi test đã bật VnPayDaThanhToan;
    // tham số xếp theo tên, ký HMAC-SHA512 vào vnp_SecureHash.
    public string TraVeVnPay(IQueryCollection query, string hashSecret)
    {
        // This route answers at once, with no payment page, and returns only these four fields
        // plus the hash. It also never checks the incoming vnp_SecureHash. The real VNPay gateway
        // makes the payer pay first, rejects a request whose signature does not match, and returns
        // further vnp_ fields such as the bank code and the transaction number.
        var (maPhanHoi, trangThai) = VnPayDaThanhToan ? ("00", "00") : ("24", "02");
        var thamSo = new SortedDictionary<string, string>(StringComparer.Ordinal)
        {
            ["vnp_Amount"] = query["vnp_Amount"], ["vnp_ResponseCode"] = maPhanHoi,
            ["vnp_TransactionStatus"] = trangThai, ["vnp_TxnRef"] = query["vnp_TxnRef"]
        };
        var chuoi = string.Join("&", thamSo.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
        using var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(hashSecret));
        return $"{query["vnp_ReturnUrl"]}?{chuoi}&vnp_SecureHash={Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes(chuoi)))}";
    }

    private JsonObject Tim(string res, string id)
    {
        if (id == null || !_kho.TryGetValue(res, out var rows)) return null;
        return rows.FirstOrDefault(r => string.Equals(Chuoi(r, "id"), id, StringComparison.OrdinalIgnoreCase));
    }

    private IEnumerable<JsonObject> Loc(string res, string truong, string giaTri)
    {
        return _kho[res].Where(r => giaTri != null && string.Equals(Chuoi(r, truong), giaTri, StringComparison.OrdinalIgnoreCase));
    }

    private string Ten(string res, JsonObject row, string truongId)
    {
        return Chuoi(Tim(res, Chuoi(row, truongId)), "ten");
    }

    private static string Chuoi(JsonObject row, string truong)
    {
        return row?[truong] is JsonValue v && v.TryGetValue(out string s) ? s : null;
    }

    // Dòng đọc ra như API thật trả về: kèm tên, ảnh, người dùng, địa chỉ...
    private JsonObject DocRa(string res, JsonObject row)
    {
        var o = row.DeepClone().AsObject();
        var id = Chuoi(row, "id");
        switch (res.ToLowerInvariant())
        {
            case "monan":
                o["theLoai"] = Ten("TheLoai", row, "theLoaiId");
                o["thuongHieu"] = Ten("ThuongHieu", row, "thuongHieuId");
                var chiTietIds = Loc("ChiTietMonAn", "monAnId", id).Select(ct => Chuoi(ct, "id")).ToHashSet(StringComparer.OrdinalIgnoreCase);
                o["anhDaTai"] = Chuoi(_kho["Anh"].FirstOrDefault(a => chiTietIds.Contains(Chuoi(a, "chiTietMonAnId") ?? "")), "duongDan");
                break;
            case "chitietmonan":
                o["ten"] = Ten("MonAn", row, "monAnId");
                o["loaiVi"] = Ten("LoaiVi", row, "loaiViId");
                o["kichCo"] = Ten("KichCo", row, "kichCoId");
                o["nguyenLieu"] = Ten("NguyenLieu", row, "nguyenLieuId");
                o["danhSachAnh"] = new JsonArray(Loc("Anh", "chiTietMonAnId", id).Select(a => (JsonNode)a.DeepClone()).ToArray());
                break;
            case "khachhang":
                var nguoiDung = Tim("NguoiDung", Chuoi(row, "nguoiDungId"));
                o["nguoiDung"] = nguoiDung?.DeepClone();
                o["ho"] = Chuoi(nguoiDung, "ho");
                o["ten"] = Chuoi(nguoiDung, "ten");
                o["hoTen"] = $"{Chuoi(nguoiDung, "ho")} {Chuoi(nguoiDung, "ten")}".Trim();
                o["sdt"] = Chuoi(nguoiDung, "sdt");
                o["diaChis"] = new JsonArray(Loc("DiaChi", "nguoiDungId", Chuoi(row, "nguoiDungId")).Select(d => (JsonNode)d.DeepClone()).ToArray());
                break;
            case "nhanvien":
                var nd = Tim("NguoiDung", Chuoi(row, "nguoiDungId"));
                foreach (var truong in new[] { "ho", "ten", "sdt", "gmail", "ngaySinh" })
                    o[truong] = nd?[truong]?.DeepClone();
                break;
            case "hoadon":
                var khachHang = Tim("KhachHang", Chuoi(row, "khachHangId"));
                o["khachHang"] = khachHang == null ? null : DocRa("KhachHang", khachHang);
                break;
            case "giamgia":
                o["daSuDung"] = Loc("HoaDon", "giamGiaId", id).Count();
                break;
        }
        return o;
    }
}
