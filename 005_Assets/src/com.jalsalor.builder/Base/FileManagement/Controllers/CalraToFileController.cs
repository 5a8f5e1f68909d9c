using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;

namespace CalraTo.FileManagement.CalraToFiles.Controllers
{
    public class CalraToFileController : BaseFileController
    {
        public CalraToFileController(ICalraToFileManager calraToFileManager) : base(calraToFileManager)
        {
        }

        public CalraToFileModel FileModel => Model as CalraToFileModel;
    }
}
