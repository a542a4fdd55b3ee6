/*
 * Runs the charger window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace BatteryCharger
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
