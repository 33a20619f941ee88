/*
 * Sends a conversion request to a web API, treats the reply text as the address of the finished
 * file, and downloads that file next to the executable. The button handler calls ExecuteCloudAPI
 * twice in turn, for an image and then a PDF, and shows each saved path.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private string ExecuteCloudAPI(string strURL, string strOutFile)
        {
            // Masks the apikey value before logging so the key stays out of debug output.
            System.Diagnostics.Debug.WriteLine(System.Text.RegularExpressions.Regex.Replace(strURL, "apikey=[^&]*", "apikey=***"));
            System.Net.WebRequest webRequest = System.Net.WebRequest.Create(strURL);
            System.Net.WebResponse webResponse = webRequest.GetResponse();
            System.IO.StreamReader respStreamReader = new System.IO.StreamReader(webResponse.GetResponseStream());
            string strResult = respStreamReader.ReadToEnd();
            webResponse.Close();
            // Removing these markers and trimming should leave a bare URL; otherwise the Uri
            // constructor throws.
            string strOut = strResult.Replace("<br>", "");
            strOut = strOut.Replace("[Output]", "");
            string strCurrentDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            // For example, an executable in C:\App with "verypdf.jpg" gives C:\App\verypdf.jpg.
            strOutFile = strCurrentDirectory + "\\" + strOutFile;
            System.Diagnostics.Debug.WriteLine(strOut);
            System.Diagnostics.Debug.WriteLine(strOutFile);

            System.Uri downloadUri = new System.Uri(strOut.Trim());
            // Only http or https addresses are downloaded; any other scheme raises WebException.
            if (downloadUri.Scheme != System.Uri.UriSchemeHttp && downloadUri.Scheme != System.Uri.UriSchemeHttps)
            {
                throw new System.Net.WebException("Unexpected download address scheme: " + downloadUri.Scheme);
            }

            using (System.Net.WebClient Client = new System.Net.WebClient())
            {
                Client.DownloadFile(downloadUri, strOutFile);
            }

            return strOutFile;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string apikey = "XXXX-XXXX-XXXX-XXXX";
            string strOut = "verypdf.jpg";
            string URL = "https://online.verypdf.com/api/?apikey=" + apikey + "&app=html2image&infile=http://www.verypdf.com&outfile=" + strOut;
            // An exception here leaves the handler, so the PDF conversion is not attempted.
            string strResultFile = ExecuteCloudAPI(URL, strOut);
            MessageBox.Show(strResultFile);

            strOut = "verypdf.pdf";
            URL = "https://online.verypdf.com/api/?apikey=" + apikey + "&app=html2pdf&infile=http://www.verypdf.com&outfile=" + strOut;
            strResultFile = ExecuteCloudAPI(URL, strOut);
            MessageBox.Show(strResultFile);
        }
    }
}
