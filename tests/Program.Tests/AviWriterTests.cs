/*
 * Writes two 3x2 frames at 25 frames per second through AviWriter, then reads the file back and
 * checks the RIFF header fields at fixed byte offsets, each frame's chunk and pixel bytes, and the
 * closing index. The calls must run in order: Open hands back the bitmap that the test paints
 * before each AddFrame, and Close completes the file before it is read.
 */
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Program.Tests
{
    public class AviWriterTests
    {
        [Fact]
        public void FileHoldsTheGivenFramesSizeAndRate()
        {
            string file = Path.GetTempFileName();
            AviWriter avi = new AviWriter();
            // The returned bitmap holds each frame: the test redraws it and then calls AddFrame,
            // and the checks below show that each frame keeps what the bitmap held at that call.
            Bitmap bitmap = avi.Open(file, 25, 3, 2);
            Color[] colors = { Color.Red, Color.FromArgb(1, 2, 3) };
            foreach (Color color in colors)
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                // The white pixel at (0, 0) marks the top-left corner, so the checks below can
                // tell which row is written first.
                bitmap.SetPixel(0, 0, Color.White);
                avi.AddFrame();
            }
            avi.Close();

            byte[] data = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(data, 0, 4));
            Assert.Equal(data.Length - 8, At(data, 4));
            // 1,000,000 microseconds / 25 frames = 40000.
            Assert.Equal(40000, At(data, 32)); // microseconds per frame
            Assert.Equal(2, At(data, 48)); // frames
            // Width 3 and height 2, as given to Open.
            Assert.Equal(3, At(data, 64));
            Assert.Equal(2, At(data, 68));
            Assert.Equal(1, At(data, 128)); // scale
            // Rate 25 over scale 1 gives 25 frames per second.
            Assert.Equal(25, At(data, 132)); // rate
            Assert.Equal(2, At(data, 140)); // length
            // 24 bits is 3 bytes per pixel, in blue, green, red order.
            Assert.Equal(24, System.BitConverter.ToInt16(data, 186)); // bits per pixel

            // Each frame: the bitmap's rows, first row first, each padded to 12 bytes.
            int offset = 224;
            foreach (Color color in colors)
            {
                // Each frame is a chunk tagged "00db" with 24 data bytes, which is 2 rows of 12
                // bytes.
                Assert.Equal("00db", Encoding.ASCII.GetString(data, offset, 4));
                Assert.Equal(24, At(data, offset + 4));
                for (int i = 0; i < 6; i++)
                {
                    Color c = i == 0 ? Color.White : color;
                    // Pixel i is in row i / 3 and column i % 3, after the 8-byte chunk header; for
                    // example i = 4 gives offset + 8 + 12 + 3.
                    int p = offset + 8 + (i / 3) * 12 + (i % 3) * 3;
                    Assert.Equal(new[] { c.B, c.G, c.R }, new[] { data[p], data[p + 1], data[p + 2] });
                }
                // An 8-byte header plus 24 data bytes gives 32 bytes per frame chunk.
                offset += 32;
            }
            Assert.Equal("idx1", Encoding.ASCII.GetString(data, offset, 4));
            // The index holds one 16-byte entry per frame: 2 × 16 = 32.
            Assert.Equal(32, At(data, offset + 4));
        }

        static int At(byte[] data, int offset)
        {
            return System.BitConverter.ToInt32(data, offset);
        }
    }
}
