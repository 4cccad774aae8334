/*
 * Starts the example form on an STA thread with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace XChartExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
