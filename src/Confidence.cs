/*
 * Plain data holders: tokens with a confidence score, grouped into a span carrying its minimum and
 * average.
 */
using System.Collections.Generic;

namespace Effidit
{
    public class ConfidentToken
    {
        public string content;
        public double confidence;
    }
    
    public class ConfidentSpan
    {
        public WordSpan posi;
        public double min_confidence;
        public double avg_confidence;
        public List<ConfidentToken> tokens;
    }
}
