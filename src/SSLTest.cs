/*
 * On start, points at a .p12 file in streaming assets and logs whether it exists. It then performs
 * a blocking HTTPS GET to a fixed image URL, presenting that file as a client certificate. The
 * response is accepted only if the server certificate has no policy errors. The response body is
 * logged as UTF-8 text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

public class SSLTest : MonoBehaviour
{
    private X509Certificate2 adminClient;

    /// <summary>
    /// Set in Start, so MakeRestCall must not run before Start.
    /// </summary>
    private string clientCertPath = string.Empty;

    private static string baseUrl = "https://storage.fitness-content.example/bonus-content-images/2_55501164bb1a1.jpg";

    // Start is called before the first frame update
    void Start()
    {
        this.clientCertPath = Application.streamingAssetsPath + "/key4.p12";

        Debug.Log(this.clientCertPath + " " + File.Exists(this.clientCertPath));
        MakeRestCall();
    }

    /// <summary>
    /// Copies raw UTF-16 code units at two bytes per char, so "ab" yields 4 bytes, with no encoding
    /// step.
    /// </summary>
    static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    public void MakeRestCall()
    {
        // Assigns the process-wide static callback, so it applies to every later
        // ServicePointManager request, not just this one.
        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

        FileStream certFile = new FileStream(clientCertPath, FileMode.Open, FileAccess.Read);
        int certLength = (int)certFile.Length;
        byte[] cert = new byte[certLength];
        certLength = certFile.Read(cert, 0, certLength);

        certFile.Close();
        // Builds the certificate straight from the file bytes without supplying a password.
        X509Certificate certificate = new X509Certificate(cert);


        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(baseUrl);

        request.ClientCertificates.Add(certificate);

        // Synchronous, so the frame stalls until the server answers. A non-success status raises
        // WebException.
        HttpWebResponse response = (HttpWebResponse)request.GetResponse();

        // display the response for testing
        using (Stream receiveStream = response.GetResponseStream())
        {
            StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);
            var responseString = readStream.ReadToEnd();
            Debug.Log("response: " + responseString);
        }
    }

    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // Any chain, name or missing-certificate error makes the handshake fail.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
