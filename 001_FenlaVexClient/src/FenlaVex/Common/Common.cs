/*
 * Wraps a native compression library for byte arrays and files, and finds certificates by
 * thumbprint. In-memory compression sizes an output buffer and lets the native call write the real
 * length back through a ref argument. Decompression needs the caller to supply the exact
 * uncompressed size. The file variants pass paths straight through. The certificate lookup shares
 * no state with the compression code.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace FenlaVex.Common
{
	public class Common
	{
		// Kompresja

		[System.Runtime.InteropServices.DllImport("cdn_sys.dll", EntryPoint = "DekompresujWPamieci_Raw")]
		private static extern int DekompresujWPamieci_Raw(byte[] pDest, ref System.Int32 pDestLen, byte[] pSrc, System.Int32 lSrcLen);



		[System.Runtime.InteropServices.DllImport("cdn_sys.dll", EntryPoint = "KompresujWPamieci_Raw")]
		private static extern int KompresujWPamieci_Raw(byte[] pDest, ref System.Int32 pDestLen, byte[] pSrc, System.Int32 lSrcLen);


		[System.Runtime.InteropServices.DllImport("cdn_sys.dll", EntryPoint = "KompresujPlik")]
		private static extern int KompresujPlik(string pSrc, string pDest);


		[System.Runtime.InteropServices.DllImport("cdn_sys.dll", EntryPoint = "DekompresujPlik")]
		private static extern int DekompresujPlik(string pSrc, string pDest);

		public static X509Certificate2 GetCertificate(string certFingerprint)
		{
			// With no location argument, this opens the current user's personal store.
			X509Store certStore = new X509Store(StoreName.My);
			certStore.Open(OpenFlags.ReadOnly);
			X509Certificate2 certificate = null;

			var enumerator = certStore.Certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var crt = enumerator.Current;
				// The comparison ignores case, and the loop does not stop at a match, so if
				// several certificates share the thumbprint the last one enumerated wins.
				if (crt.Thumbprint.ToLower() == certFingerprint.ToLower())
				{
					certificate = crt;
				}
			}
			certStore.Close();

			// No match, or a match with an empty subject, is reported as a bad thumbprint
			// argument.
			if (certificate == null || certificate.Subject == null || certificate.Subject.Length == 0)
			{
				throw new ArgumentException("Invalid parameter", "certFingerprint");
			}

			return certificate;
		}




		/// <summary>
		/// Kompresja wektora danych
		/// </summary>
		/// <param name="data">Dane do kompresji</param>
		/// <returns>Dane skompresowane</returns>
		public static byte[] Compress(byte[] data)
		{
			// The buffer leaves headroom for input that does not compress: 1000 bytes get a 1010 +
			// 12 = 1022 byte buffer.
			byte[] res = new byte[(int)(data.Length * 1.01) + 12];
			int res_len = res.Length;

            int result = KompresujWPamieci_Raw(res, ref res_len, data, data.Length);
            if (result != 0) {
                throw new Exception("Unknown error while compressing data");
            }

            // The native call has replaced res_len with the bytes it wrote, so the result holds
            // only compressed data.
            Array.Resize(ref res, res_len);

			return res;
		}

		/// <summary>
		/// Dekompresja wektora danych
		/// </summary>
		/// <param name="data">Dane do dekompresji</param>
		/// <param name="uncompressedLength">Rozmiar wektora wynikowego</param>
		/// <returns>Dane zdekompresowane</returns>
		public static byte[] Uncompress(byte[] data, long uncompressedLength) {
			// The buffer is allocated and returned at exactly the length the caller passes.
			byte[] res = new byte[uncompressedLength];
			int outputLength = (int)uncompressedLength;
            int result = DekompresujWPamieci_Raw(res, ref outputLength, data, data.Length);

            // A status of -5 is reported separately, as an output buffer that is too small.
            if (result == -5) {
                throw new Exception("Buffer is too small");
            }
            if (result != 0) {
                throw new Exception("Unknown error while compressing data");
            }

			return res;
		}

		/// <summary>
		/// Kompresja pliku
		/// </summary>
		/// <param name="srcFileName">Plik o nieskompresowanej zawartości</param>
		/// <param name="destFileName">Plik wynikowy o skompresowanej zawartości</param>
		public static int Compress(string srcFileName, string destFileName) {
			// Returns the native status code unchanged instead of throwing.
			return KompresujPlik(srcFileName, destFileName);
		}

		/// <summary>
		/// Dekompresja pliku
		/// </summary>
		/// <param name="srcFileName">Plik o skompresowanej zawartości</param>
		/// <param name="destFileName">Plik wynikowy o zdekompresowanej zawartości</param>
		public static int Uncompress(string srcFileName, string destFileName) {
			return DekompresujPlik(srcFileName, destFileName);
		}
    }
}
