using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    public partial class ChartAxis
    {
        /// <summary>
        /// The look of an axis; a change renders the axis again.
        /// </summary>
        public class AxisStyles
        {
            private ChartAxis m_Owner;
            private Font m_LabelFont = new Font(FontFamily.GenericSansSerif, 8.25f);
            private Font m_AnnotationFont = new Font(FontFamily.GenericSansSerif, 8.25f);
            private string m_AnnotationText = string.Empty;
            private bool m_DrawLabels = true;
            private bool m_DrawScale = true;
            private bool m_DrawAnnotation;
            private StringAlignment m_AnnotationAlignment = StringAlignment.Center;
            private Color m_AnnotationColor = Color.Black;
            private Color m_LabelColor = Color.Black;
            private Color m_TicColor = Color.Black;
            private AxisAnnoationDirection m_AnnotationDirection = AxisAnnoationDirection.Parallel;
            private RectangleF m_AnnotationRectangle;
            private int m_LabelTicLength = 6;
            private int m_MinorTicLength = 3;
            private int m_OffsetLabel = 2;
            private bool m_StandardTicDirection = true;
            private float m_BufferedMaxLabelWidth;
            private int m_BufferedLabelHeight;

            internal AxisStyles(ChartAxis owner)
            {
                m_Owner = owner;
            }

            /// <summary>
            /// The tick spacing follows the label size, so a new font sets new ticks.
            /// </summary>
            public Font LabelFont
            {
                get { return m_LabelFont; }
                set
                {
                    m_LabelFont = value;
                    if (m_Owner.Drawing != null)
                    {
                        m_Owner.Drawing.FontChanged(ChartFontType.AxisLabel);
                    }
                    m_Owner.OnScalingChanged();
                }
            }

            public Font AnnotationFont
            {
                get { return m_AnnotationFont; }
                set
                {
                    m_AnnotationFont = value;
                    if (m_Owner.Drawing != null)
                    {
                        m_Owner.Drawing.FontChanged(ChartFontType.AxisAnnotation);
                    }
                    m_Owner.Update();
                }
            }

            /// <summary>
            /// The caption of the axis.
            /// </summary>
            public string AnnotationText
            {
                get { return m_AnnotationText; }
                set { m_AnnotationText = value; m_Owner.Update(); }
            }

            public bool DrawLabels
            {
                get { return m_DrawLabels; }
                set { m_DrawLabels = value; m_Owner.Update(); }
            }

            /// <summary>
            /// Draws the axis line and its ticks.
            /// </summary>
            public bool DrawScale
            {
                get { return m_DrawScale; }
                set { m_DrawScale = value; m_Owner.Update(); }
            }

            public bool DrawAnnotation
            {
                get { return m_DrawAnnotation; }
                set { m_DrawAnnotation = value; m_Owner.Update(); }
            }

            public StringAlignment AnnotationAlignment
            {
                get { return m_AnnotationAlignment; }
                set { m_AnnotationAlignment = value; m_Owner.Update(); }
            }

            public Color AnnotationColor
            {
                get { return m_AnnotationColor; }
                set { m_AnnotationColor = value; m_Owner.Update(); }
            }

            public Color LabelColor
            {
                get { return m_LabelColor; }
                set { m_LabelColor = value; m_Owner.Update(); }
            }

            /// <summary>
            /// Colour of the axis line and the ticks.
            /// </summary>
            public Color TicColor
            {
                get { return m_TicColor; }
                set { m_TicColor = value; m_Owner.Update(); }
            }

            /// <summary>
            /// Parallel or orthogonal to the axis; a vertical parallel or a horizontal orthogonal
            /// caption is drawn turned by 90 degrees.
            /// </summary>
            public AxisAnnoationDirection AnnotationDirection
            {
                get { return m_AnnotationDirection; }
                set { m_AnnotationDirection = value; m_Owner.Update(); }
            }

            /// <summary>
            /// The caption's box, relative to the axis position.
            /// </summary>
            public RectangleF AnnotationRectangle
            {
                get { return m_AnnotationRectangle; }
                set { m_AnnotationRectangle = value; m_Owner.Update(); }
            }

            /// <summary>
            /// Length in pixels of a labelled tick.
            /// </summary>
            public int LabelTicLength
            {
                get { return m_LabelTicLength; }
                set { m_LabelTicLength = value; m_Owner.Update(); }
            }

            public int MinorTicLength
            {
                get { return m_MinorTicLength; }
                set { m_MinorTicLength = value; m_Owner.Update(); }
            }

            /// <summary>
            /// Space in pixels between the end of a labelled tick and its label.
            /// </summary>
            public int OffsetLabel
            {
                get { return m_OffsetLabel; }
                set { m_OffsetLabel = value; m_Owner.Update(); }
            }

            /// <summary>
            /// True: ticks and labels lie below a horizontal axis and left of a vertical one;
            /// false: on the other side.
            /// </summary>
            public bool StandardTicDirection
            {
                get { return m_StandardTicDirection; }
                set { m_StandardTicDirection = value; m_Owner.Update(); }
            }

            /// <summary>
            /// Width of the widest current label in LabelFont.
            /// </summary>
            public float BufferedMaxLabelWidth
            {
                get { return m_BufferedMaxLabelWidth; }
            }

            /// <summary>
            /// Height of the current labels in LabelFont.
            /// </summary>
            public int BufferedLabelHeight
            {
                get { return m_BufferedLabelHeight; }
            }

            internal Size MeasureLabel(string label)
            {
                return TextRenderer.MeasureText(label, m_LabelFont);
            }

            /// <summary>
            /// Measures the labels of the drawing list (no labels: 0 and 0).
            /// </summary>
            internal void MeasureLabels(List<DrawingListItems> list)
            {
                m_BufferedMaxLabelWidth = 0;
                m_BufferedLabelHeight = 0;
                foreach (DrawingListItems item in list)
                {
                    if (item.HasLabel)
                    {
                        Size size = MeasureLabel(item.Label);
                        m_BufferedMaxLabelWidth = Math.Max(m_BufferedMaxLabelWidth, size.Width);
                        m_BufferedLabelHeight = Math.Max(m_BufferedLabelHeight, size.Height);
                    }
                }
            }
        }
    }
}
