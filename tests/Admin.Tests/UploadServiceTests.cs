/*
 * Checks that UploadService stores an uploaded image under an uploads folder of the given web
 * root, returns a matching "/uploads/" URL that keeps the extension, and deletes it exactly once.
 */
using Admin.Service.Service;
using Microsoft.AspNetCore.Components.Forms;
using Xunit;

namespace Admin.Tests;

public class UploadServiceTests
{
    /// <summary>
    /// In-memory browser file whose OpenReadStream returns a new stream over the given bytes on
    /// every call.
    /// </summary>
    private class TepAnh(string name, byte[] noiDung) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public long Size => noiDung.Length;
        public string ContentType => "image/png";
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(noiDung);
    }

    [Fact]
    public async Task LuuAnhVaoUploads_RoiXoa()
    {
        // A new GUID-named temp folder keeps each run separate; it is removed recursively at the
        // end.
        var thuMucWeb = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var service = new UploadService(thuMucWeb);

        var ketQua = await service.UploadImageAsync(new TepAnh("mon.png", new byte[] { 1, 2, 3 }));
        Assert.Equal("/uploads/" + ketQua.FileName, ketQua.Url);
        Assert.EndsWith(".png", ketQua.FileName);
        var duongDan = Path.Combine(thuMucWeb, "uploads", ketQua.FileName);
        Assert.Equal(new byte[] { 1, 2, 3 }, await File.ReadAllBytesAsync(duongDan));

        Assert.True(await service.DeleteImageAsync(ketQua.FileName));
        Assert.False(File.Exists(duongDan));
        // Deleting the same name a second time returns false because the file no longer exists.
        Assert.False(await service.DeleteImageAsync(ketQua.FileName));
        Directory.Delete(thuMucWeb, true);
    }
}
