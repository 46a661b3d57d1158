namespace Effidit
{
    // 新的删除信息
    public class NewDeletionInfo
    {
        /// <summary>
        /// Offset is measured in the document after the change.
        /// </summary>
        public string Text;  // 删除的字符串
        public int Offset;   // 其在被修改文档中的位置
    }
}
