using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class ContentLengthFrameBuffer : StreamFrameBuffer
{
    private bool headerParsed;
    private string contentType;
    private int contentLength;

    public ContentLengthFrameBuffer(Stream b) : base(b)
    {
        this.MinHeaderBytes = "Content-Length".Length;
        this.headerParsed = false;
        this.contentLength = -1;
        this.contentType = string.Empty;
    }

    private bool ParseHeaders()
    {
        bool flag = false;
        int startIndex = this.ReadPosition;
        int num2 = startIndex;
        int num3 = startIndex + 1;
        while (!flag && (num3 < this.BytesFilled))
        {
            if ((this.FrameBuffer[startIndex] == 13) && (this.FrameBuffer[num3] == 10))
            {
                string text = Encoding.ASCII.GetString(this.FrameBuffer, num2, startIndex - num2);
                num2 = num3 + 1;
                if (text.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(text, @"\d+");
                    if (match != Match.Empty)
                    {
                        this.contentLength = int.Parse(match.Value);
                    }
                }
                if (text.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match match2 = Regex.Match(text, @"\d+");
                    if (match2 != Match.Empty)
                    {
                        this.contentLength = int.Parse(match2.Value);
                    }
                }
                if (text.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    string[] strArray = text.Split(new char[] { ':' });
                    if (strArray.Length > 1)
                    {
                        this.contentType = strArray[1].Trim();
                    }
                }
                flag = (text == "") && (this.contentLength > 0);
            }
            startIndex = num3;
            num3++;
        }
        if (flag)
        {
            this.ReadPosition = num3;
            this.AvailableBytes = this.BytesFilled - this.ReadPosition;
        }
        else
        {
            this.contentLength = -1;
        }
        return flag;
    }

    public override byte[] ReadFrame()
    {
        byte[] dst = null;
        this.contentLength = -1;
        this.contentType = string.Empty;
        while (dst == null)
        {
            if ((this.AvailableBytes >= this.contentLength) && this.headerParsed)
            {
                dst = new byte[this.contentLength];
                Buffer.BlockCopy(this.FrameBuffer, this.ReadPosition, dst, 0, this.contentLength);
                this.ReadPosition += this.contentLength;
                this.AvailableBytes = this.BytesFilled - this.ReadPosition;
                this.headerParsed = false;
                return dst;
            }
            if ((this.AvailableBytes > this.MinHeaderBytes) && !this.headerParsed)
            {
                this.headerParsed = this.ParseHeaders();
            }
            if (!(this.headerParsed && (this.AvailableBytes >= this.contentLength)))
            {
                if ((this.Capacity - this.BytesFilled) < 0x19000)
                {
                    if ((this.AvailableBytes != 0) && (this.ReadPosition != 0))
                    {
                        if ((this.AvailableBytes + this.ReadPosition) <= this.FrameBuffer.Length)
                        {
                            Buffer.BlockCopy(this.FrameBuffer, this.ReadPosition, this.FrameBuffer, 0, this.AvailableBytes);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + this.AvailableBytes.ToString() + " + " + this.ReadPosition.ToString() + " > " + this.FrameBuffer.Length.ToString());
                        }
                    }
                    this.ReadPosition = 0;
                    this.BytesFilled = this.AvailableBytes;
                }
                if (this.FillBuffer(0x19000) == 0)
                {
                    return null;
                }
            }
        }
        return dst;
    }

    public int ContentLength
    {
        get
        {
            return this.contentLength;
        }
    }

    public string ContentType
    {
        get
        {
            return this.contentType;
        }
    }
}
