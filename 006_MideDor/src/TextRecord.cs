using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

//*****************************************************************
public class TextRecord
{
    public int Identifier;
    public byte Category;
    public byte TextLength;
    public string Text;

    public TextRecord(byte[] ret, int startIndex)
    { 
        this.Identifier = ret[startIndex] << 24 |
                          ret[startIndex + 1] << 16 |
                          ret[startIndex + 2] << 8 |
                          ret[startIndex + 3];

        this.Category = ret[startIndex + 4];
        this.TextLength = ret[startIndex + 5];
        this.Text = UTF8Encoding.UTF8.GetString(ret, startIndex + 6, (int)this.TextLength);
    }
}
