// Stand-in for Simbox (the SimStore client library): the encryption stream only the instructor program (012)
// uses to write encrypted copies of the session files, beside Simbox.Client.cs. Working replacement (logic):
// Triple-DES in CBC mode over the given stream with the caller's key and IV (a key the algorithm refuses, such as
// an all-zero one, throws CryptographicException as the real cipher does).
using System.IO;
using System.Security.Cryptography;

namespace Simbox
{
    public class Crypt : Stream
    {
        public enum Direction
        {
            Encrypt,
            Decrypt
        }

        readonly CryptoStream stream;

        public Crypt(Stream target, Direction direction, byte[] iv, byte[] key)
        {
            using (TripleDES des = TripleDES.Create())
            {
                ICryptoTransform transform = direction == Direction.Encrypt ? des.CreateEncryptor(key, iv) : des.CreateDecryptor(key, iv);
                stream = new CryptoStream(target, transform, direction == Direction.Encrypt ? CryptoStreamMode.Write : CryptoStreamMode.Read);
            }
        }

        /// <summary>Writes the last (padded) block.</summary>
        public void FlushFinal()
        {
            if (!stream.HasFlushedFinalBlock)
                stream.FlushFinalBlock();
        }

        public override void Write(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }
        public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
        public override void Flush() { stream.Flush(); }
        public override bool CanRead { get { return stream.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return stream.CanWrite; } }
        public override long Length { get { throw new System.NotSupportedException(); } }
        public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
        public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
        public override void SetLength(long value) { throw new System.NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FlushFinal();
                stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
