/*
 * Holds fields for a source file, an output file, an option string and a Process, with an empty
 * constructor and an empty performTransform.
 */
using System.Diagnostics;

namespace wav2mp3
{
    class Transformer
    {
        private enum Format
        {
            PDF, Png = 2, PDFA = 9
        }

        public string _tempSourceFile = "";

        public Process p = null;

        public string sourceFile = "";
        public string outputFile = "";

        public string option = "";


        public Transformer()
        {

        }

        public void performTransform()
        {

        }
    }
}
