/*
 * Stores browser-picked images in an uploads folder inside the web root and removes them by name.
 * Each stored name is random, so two uploads with the same original name do not collide.
 */
using Admin.Service.IService;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service.Service
{
    // Lưu ảnh vào wwwroot/uploads, trả về đường dẫn /uploads/tên-file.
    public class UploadService : IUploadService
    {
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes, passed to OpenReadStream as the largest file size
        /// accepted.
        /// </summary>
        private const long KichThuocToiDa = 10 * 1024 * 1024;
        private readonly string _thuMuc;

        public UploadService(string thuMucWeb)
        {
            _thuMuc = Path.Combine(thuMucWeb, "uploads");
        }

        public async Task<UploadResult> UploadImageAsync(IBrowserFile file)
        {
            try
            {
                // Creates the folder on the first upload and does nothing when it already exists.
                Directory.CreateDirectory(_thuMuc);
                // Only the original extension is kept; "photo.JPG", for example, becomes 32 hex
                // digits followed by ".JPG".
                var fileName = Guid.NewGuid().ToString("N") + Path.GetExtension(file.Name);
                await using (var doc = file.OpenReadStream(KichThuocToiDa))
                await using (var luu = File.Create(Path.Combine(_thuMuc, fileName)))
                {
                    await doc.CopyToAsync(luu);
                }
                // Both streams are closed by this point, so the file is complete before its URL is
                // returned.
                return new UploadResult { Url = "/uploads/" + fileName, FileName = fileName };
            }
            catch (IOException)
            {
                // Callers get null on a disk or stream I/O error and must check for it.
                return null;
            }
        }

        public Task<bool> DeleteImageAsync(string fileName)
        {
            // Path.GetFileName drops any folder part, so "/uploads/a.png" and "a.png" both target
            // uploads/a.png. A null name resolves to the folder itself, which File.Exists reports
            // as missing, so the method returns false.
            var duongDan = Path.Combine(_thuMuc, Path.GetFileName(fileName ?? ""));
            if (!File.Exists(duongDan)) return Task.FromResult(false);
            // The work runs synchronously, and the result is wrapped in a completed task.
            File.Delete(duongDan);
            return Task.FromResult(true);
        }
    }
}
