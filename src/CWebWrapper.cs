using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections;
using System.Windows.Forms;
// Used to enable the use of SSL (ICertificatePolicy)
using System.Security.Cryptography.X509Certificates;

namespace BF2AutoLoader
{

	/// <summary>
	/// Sends POST requests to the web service and splits its reply on '|'.
	/// </summary>
	public class CWebWrapper
	{
		public CWebWrapper()
		{
		}
		
		/// <summary>
		/// Returns the reply split on '|', or null after showing a message box for a non-OK status,
		/// an "error" reply or any exception.
		/// </summary>
		public ArrayList Request(string _url, string _action, ArrayList _args)
		{
			ArrayList returnValue = new ArrayList();
			
			string Html = "";
			
			// Build argument for POST request
			string Param = this.GetArg(_action, _args);
			byte[] Buffer = Encoding.UTF8.GetBytes(Param);
			
			// Create request to the page
			ServicePointManager.CertificatePolicy = new CertPolicy();
			// The certificate policy set just above applies to the whole process, not only to this
			// request.
			HttpWebRequest Web = (HttpWebRequest)WebRequest.Create(_url);
			Web.ContentType = "application/x-www-form-urlencoded";
			Web.Method = "POST";
			//Add a timeout;			
			Web.Timeout = 5000;
			Web.ContentLength = Buffer.Length;
		
            // Try to send it and wait for a response
            try
            {
                // Send Request
                Stream _stream = Web.GetRequestStream();
                _stream.Write(Buffer, 0, Buffer.Length);
                _stream.Close();

                // Get Response
                HttpWebResponse _response = (HttpWebResponse)Web.GetResponse();
                if (_response.StatusCode != HttpStatusCode.OK)
                {
                    MessageBox.Show("An error occured while contacting the server : " + _response.StatusCode, "An error occured", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _response.Close();
                    return null;
                }

                StreamReader _responseStream = new StreamReader(_response.GetResponseStream(), Encoding.UTF8);
                Html = _responseStream.ReadToEnd();
                _responseStream.Close();

                string[] aReply = Html.Split("|".ToCharArray());
                // For "login", an "error|message" reply is returned to the caller instead of being
                // shown.
                if (_action != "login")
                    if (aReply[0].ToLower() == "error")
                    {
                        MessageBox.Show(aReply[1], "An error occured", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return null;
                    }

                for (int i = 0; i < aReply.Length; i++)
                    returnValue.Add(aReply[i]);

                return returnValue;
            }
            catch (Exception _e)
            {
                MessageBox.Show("Failed to connect to server. (" + _e.ToString() + ") (" + Html + ")", "An error occured", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            
			
		}
		
		private string GetArg(string Action, ArrayList Args)
		{
			
			int index = 0;
			// Example: action "x" with args "a b" and 5 gives "action=x&arg0=a%20b&arg1=5". Only
			// argument values are escaped, not the action.
			string Buff = "action=" + Action;
			
			// Null args send the action alone.
			if (Args == null) return Buff;
			
			foreach (object o in Args)
			{
				Buff += "&arg" + index++ + "=" + Uri.EscapeDataString(o.ToString());
			}
			
			return Buff;
			
		}
	}
	
	// Certificate policy used for SSL requests to the web service.
	public class CertPolicy: ICertificatePolicy
	{
		 /// <summary>
		 /// Accepts a certificate only when the reported problem code is 0.
		 /// </summary>
		 public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
		 {
			    // Accept the certificate only when no validation problem was reported.
			    return certificateProblem == 0; 
		 }
	}
	
}
