/*
 * Converts a System.Drawing.Color into an Open XML HslColor element, storing hue, saturation and
 * luminance in DrawingML units, and can scale the luminance afterwards.
 */
using DocumentFormat.OpenXml;
using System;
using System.Drawing;
using System.Linq;
using DO_Lib = DocumentFormat.OpenXml;
using DO_Drawing = DocumentFormat.OpenXml.Drawing;
using DO_Presentation = DocumentFormat.OpenXml.Presentation;

namespace ImportPptx
{
    public class HslColorEx : DO_Drawing.HslColor
    {
        /// <summary>
        /// 构建HslColor
        /// </summary>
        /// <param name="color">hex：(168,237,255)</param>
        public HslColorEx(Color color)
        {
            //Initialize
            this.HueValue = new DO_Lib.Int32Value(0);
            this.LumValue = new DO_Lib.Int32Value(0);
            this.SatValue = new DO_Lib.Int32Value(0);

            // Channels are normalised to 0..1 and luminance is the midpoint of the highest and
            // lowest. For (168,237,255), low is 0.659, high is 1.0 and luminance is 0.829.
            double clrRr = color.R / 255.0;
            double clrGg = color.G / 255.0;
            double clrBb = color.B / 255.0;

            double clrLow = Math.Min(Math.Min(clrRr, clrGg), clrBb);
            double clrHigh = Math.Max(Math.Max(clrRr, clrGg), clrBb);
            double clrDiff = clrHigh - clrLow;

            double clrHh = 0; double clrSs = 0; double clrLl = 0;

            clrLl = (clrHigh + clrLow) / 2d;

            // Greys have equal channels, so hue and saturation stay 0 and only luminance is set.
            if (clrDiff == 0)
            {
                clrHh = 0;
                clrSs = 0;
            }
            else
            {
                double clrHl = 0;
                // For luminance 0.829 the second form applies: 0.341 / (2 - 1.659) gives a
                // saturation of 1.0.
                clrSs = (clrLl < 0.5) ? (clrDiff / (clrHigh + clrLow)) : (clrDiff / (2d - clrHigh - clrLow));

                double clrRf = ((clrHigh - clrRr) / 6d + clrDiff / 2d) / clrDiff;
                double clrGf = ((clrHigh - clrGg) / 6d + clrDiff / 2d) / clrDiff;
                double clrBf = ((clrHigh - clrBb) / 6d + clrDiff / 2d) / clrDiff;

                // The highest channel is picked by checking red first, then green, then blue. In
                // the example blue is highest, so hue = 2/3 + 0.535 - 0.667 = 0.535.
                if (clrRr == clrHigh)
                {
                    clrHl = clrBf - clrGf;
                }
                else
                {
                    if (clrGg == clrHigh)
                    {
                        clrHl = (1.0 / 3.0) + clrRf - clrBf;
                    }
                    else
                    {
                        clrHl = (2.0 / 3.0) + clrGf - clrRf;
                    }
                }

                //revise the colord
                if (clrHl < 0)
                    clrHl += 1;
                if (clrHl > 1)
                    clrHl -= 1;

                // Hue is truncated to whole degrees before scaling, so 0.535 becomes 192 degrees
                // and is stored as 11,520,000 in 60000ths.
                clrHh = (int)(clrHl * 360.0);
            }

            this.HueValue.Value = (int)(clrHh * 60000);
            // Saturation and luminance are stored in 100000ths, giving 100000 and 82941 in the
            // example.
            this.SatValue.Value = (int)(clrSs * 100000.0);
            this.LumValue.Value = (int)(clrLl * 100000.0);
        }

        public void applyLumModulation(int value)
        {
            // The value is in 100000ths, so 75000 scales luminance by 0.75, turning 82941 into
            // 62205.
            double realVal = value / 100000.0;
            this.LumValue.Value = (int)(this.LumValue.Value * realVal);
        }

    }
}
