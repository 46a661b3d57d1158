/*
 * Holds a text range as a start offset and a length, with End derived as their sum. TextPiece
 * pairs a string with such a range, which starts empty at offset zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Effidit
{
    ///<summary>
    ///The class for holding searching reslt
    ///查找结果
    ///</summary>
    public class TextHit
    {
        private int start_ = 0;
        private int length_ = 0;
        public int Start { get { return start_; } set { start_ = value; } }
        public int Length { get { return length_; } set { length_ = value; } }
        public int End { get { return start_ + length_; } }

        public TextHit(int s = 0, int len = 0) {
            start_ = s;
            length_ = len;
        }
    }

    public class TextPiece
    {
        public string Str;
        public TextHit Selection = new TextHit(0, 0);

        public TextPiece() { }
    }
}
