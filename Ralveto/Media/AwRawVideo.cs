/*
 * Writes raw frames to a file. StartVideo creates the file with a 16-byte header: a fixed magic
 * value, a frame count written as 0, the width and the height, with the magic value, width and
 * height stored big-endian. AddFrame appends each frame's bytes and counts them. Close seeks back
 * to store the final count at offset 4 and closes the writer. StartVideo catches any failure and
 * returns false, leaving RecordingRaw false because recordRaw is set last.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace Ralveto.Media
{
    public class AwRawVideo
    {
        uint magicId;
        int Width;
        int Height;
        int frameCount;
        List<byte[]> allFrames;

        Stream output;
        BinaryWriter writer;
        bool recordRaw;

        public bool RecordingRaw
        {
            get { return recordRaw; }
        }

        public AwRawVideo(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            recordRaw = false;
        }

        public bool StartVideo(string DatVideoFileName)
        {

            byte[] data = null;
            try
            {
                magicId = 0xA2E0CE52;
                frameCount = 0;
                allFrames = new List<byte[]>();
                output = new FileStream(DatVideoFileName, FileMode.Create);
                writer = new BinaryWriter(output);

                data = BitConverter.GetBytes(magicId);
                writer.Write(ConvertToBig(data));
                writer.Write((int)0);
                writer.Write(ConvertToBig(BitConverter.GetBytes(Width)));
                writer.Write(ConvertToBig(BitConverter.GetBytes(Height)));
                recordRaw = true;
            }
            catch (Exception ex)
            {

            }
            return recordRaw;
        }

        public void AddFrame(byte[] frame)
        {
            this.frameCount++;

            // Samples are 16-bit and written as given, high byte first from ImageData. On a
            // big-endian host each pair is swapped in place, which also changes the caller's array.
            if (!BitConverter.IsLittleEndian)
            {
                for (int i = 0; i < frame.Length; i += 2)
                {
                    byte tmp = frame[i];
                    // Swap high and low
                    frame[i] = frame[i + 1];
                    frame[i + 1] = tmp;
                }
            }
            writer.Write(frame, 0, frame.Length);
        }

        public bool Close()
        {
            recordRaw = false;
            // Offset 4 is the count field just after the magic value. It is rewritten big-endian
            // to match the other header fields.
            writer.Seek(4, SeekOrigin.Begin);
            writer.Write(ConvertToBig(BitConverter.GetBytes(frameCount)));
            writer.Close();
            return true;
        }

        public double FrameRate
        {
            get { return 0; }
        }

        /// <summary>
        /// Reverses the bytes in place on little-endian hosts so fields are stored most significant
        /// byte first. On big-endian hosts BitConverter already gives that order.
        /// </summary>
        private byte[] ConvertToBig(byte[] data)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(data);
            return data;
        }
    }
}
