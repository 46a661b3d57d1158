/*
 * Plain holder with public fields for a loaded file's encoding, text, binary flag, loaded byte
 * count, first page and error.
 */
namespace Effidit
{
    public class FileContent
    {
        public FileEncoding encoding = new FileEncoding();

        public string text;

        public bool is_binary;

        public int loaded_byte_num;

        public FilePageSpec first_page;

        public FileLoadingError error;
    }
}
