/*
 * Holds one match's position, length and text in plain settable properties.
 */
using System;

namespace ImportPptx
{
    public class MatchInfo
    {
        public MatchInfo()
        {

        }

        public int Index { get; set; }

        public int Length { get; set; }

        public string Value { get; set; }
    }
}
