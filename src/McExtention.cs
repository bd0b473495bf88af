using System;

namespace ImportPptx
{
    public class McExtention
    {
        public McExtention()
        {

        }

        public int Index { get; set; }

        public int Length { get; set; }

        public string Value { get; set; }
    }
}
