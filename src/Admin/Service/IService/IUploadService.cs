/*
 * Saves an image picked in the browser and deletes one by file name. UploadResult carries the
 * public URL and the stored file name.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service.IService
{
    public interface IUploadService
    {
        Task<UploadResult> UploadImageAsync(IBrowserFile file);
        Task<bool> DeleteImageAsync(string fileName);
    }

    public class UploadResult
    {
        public string Url { get; set; }
        public string FileName { get; set; }
    }
}
