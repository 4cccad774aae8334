using System;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// Gives the property grid the range and the steps of a spin button for a numeric property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SpinButtonIncrementAttribute : Attribute
    {
        public SpinButtonIncrementAttribute(double minimum, double maximum, double smallIncrement, double largeIncrement)
        {
            Minimum = minimum;
            Maximum = maximum;
            SmallIncrement = smallIncrement;
            LargeIncrement = largeIncrement;
        }

        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public double SmallIncrement { get; private set; }
        public double LargeIncrement { get; private set; }
    }
}
