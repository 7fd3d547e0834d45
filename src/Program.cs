/*
 * Runs the message loop on a new Form1 until that form closes.
 */
using System;
using System.Windows.Forms;

namespace onyx {
    static class Program {

        [STAThread]
        static void Main() {
            Application.Run(new Form1());
        }
    }
}
