/*
 * Calls Form1's private ExecuteCloudAPI through reflection with a local request URL and checks
 * that it fails with a WebException reporting an unexpected download address scheme.
 */
using System.Net;
using System.Reflection;
using Xunit;

namespace WindowsFormsApplication1
{
    public class ExecuteCloudAPITests
    {
        [Fact]
        public void AnswerWithoutDownloadAddressIsRefused()
        {
            MethodInfo executeCloudAPI = typeof(Form1).GetMethod("ExecuteCloudAPI", BindingFlags.NonPublic | BindingFlags.Instance);
            string strURL = "http://127.0.0.1:8089/api/?app=html2pdf&infile=http://127.0.0.1/&outfile=refused.pdf";
            // Reflection wraps exceptions thrown inside the invoked method in
            // TargetInvocationException, so the WebException is read from InnerException.
            TargetInvocationException error = Assert.Throws<TargetInvocationException>(() => executeCloudAPI.Invoke(new Form1(), new object[] { strURL, "refused.pdf" }));
            Assert.Equal("Unexpected download address scheme: error", Assert.IsType<WebException>(error.InnerException).Message);
        }
    }
}
