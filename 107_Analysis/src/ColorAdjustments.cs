/*
 * Adjusts the colours of 24-bit pixel buffers in place, reading each pixel as blue, green and red
 * bytes. EnhanceVividColors raises the saturation of pixels that are already colourful,
 * BalanceWhite divides the channels by gains taken from a reference colour supplied by
 * EstimateReferenceColor, ApplyGammaCorrection bends tones so a chosen level lands at mid-grey,
 * and NormalizeLevels stretches each channel between given bounds. EnhanceVividColors and
 * NormalizeLevels step through rows by stride, while BalanceWhite and ApplyGammaCorrection walk
 * the buffer as one unbroken run of triples. The methods share no state and can be called in any
 * order.
 */
using System;
using System.Drawing;
using Gardalor.Analysis;


public partial class ColorAdjustments {
    /// <summary>
    /// Changes only pixels whose channel spread exceeds minRange and whose HSV saturation (1 -
    /// min/max) exceeds minSaturation; every other pixel is written back unchanged. Changed pixels
    /// keep their hue and their value (the max channel) while their saturation rises. Example with
    /// minSaturation 0.5, strength 0.5 and a small minRange: B50 G100 R200 has saturation 0.75 and
    /// hue 0.33 (sector 0), the boost gives about 0.854, and the pixel becomes R200 G86 B29.
    /// </summary>
    static unsafe public void EnhanceVividColors(byte[] pixels, int width, int height, int stride, int minRange, double minSaturation, double strength) {
        fixed (byte* start = pixels) {
            for (int row = 0; row < height; row++) {
                byte* pixel = start + row * stride;
                for (int column = 0; column < width; column++) {
                    byte blue = *pixel;
                    byte green = *(pixel + 1);
                    byte red = *(pixel + 2);
                    byte max = (byte)Math.Max(Math.Max(blue, green), red);
                    byte min = (byte)Math.Min(Math.Min(blue, green), red);
                    if (max - min > minRange && (1 - ((double)min / (double)max)) > minSaturation) {
                        // Hue is measured in sixths of a turn, as in the usual HSV conversion; the
                        // +6 on the second red branch keeps hues between magenta and red positive.
                        double hue = 0;
                        if (max == red && green >= blue) {
                            hue = ((double)(green - blue) / (double)(max - min));
                        }
                        else if (max == red && green < blue) {
                            hue = ((double)(green - blue) / (double)(max - min)) + 6;
                        }
                        else if (max == green) {
                            hue = ((double)(blue - red) / (double)(max - min)) + 2;
                        }
                        else {
                            hue = ((double)(red - green) / (double)(max - min)) + 4;
                        }
                        {
                            // The integer part picks one of six hue sectors and fraction is the
                            // position inside it; the modulo keeps sector within 0 to 5 for the
                            // switch below.
                            int sector = (int)Math.Floor(hue);
                            double fraction = hue - sector;
                            sector %= 6;
                            double saturation = 1;
                            byte low;
                            byte falling;
                            byte rising;
                            if (max == 0) {
                                saturation = 0;
                            }
                            else {
                                // For any positive strength the exponent is below 1, so a
                                // normalised saturation between 0 and 1 raised to it grows.
                                // Strength above 0.8 is held at exponent 0.2, and strength 0
                                // leaves saturation unchanged.
                                double exponent;
                                if (strength > 0.8) {
                                    exponent = 0.2;
                                }
                                else {
                                    exponent = 1 - strength;
                                }
                                saturation = 1 - ((double)min / (double)max);
                                // Maps the span from minSaturation to 1 onto itself through the
                                // power curve, so both ends stay fixed while values in between
                                // move toward 1.
                                saturation = minSaturation + Math.Pow((saturation - minSaturation) / (1 - minSaturation), exponent) * (1 - minSaturation);
                            }
                            if (saturation > 1) {
                                saturation = 1;
                            }
                            // Rebuilds the channels from HSV with value equal to max: low is the
                            // smallest channel, and falling and rising are the channels that move
                            // down or up across the sector.
                            low = (byte)(max * (1 - saturation));
                            falling = (byte)(max * (1 - (fraction * saturation)));
                            rising = (byte)(max * (1 - ((1 - fraction) * saturation)));
                            switch (sector) {
                                case 0: red = max; green = rising; blue = low; break;
                                case 1: red = falling; green = max; blue = low; break;
                                case 2: red = low; green = max; blue = rising; break;
                                case 3: red = low; green = falling; blue = max; break;
                                case 4: red = rising; green = low; blue = max; break;
                                case 5: red = max; green = low; blue = falling; break;
                            }
                        }
                    }
                    *pixel = blue;
                    *(pixel + 1) = green;
                    *(pixel + 2) = red;
                    pixel += 3;
                }
            }
        }
    }

    /// <summary>
    /// Each gain works out to the reference channel divided by the average of the reference's three
    /// channels, then moved 30% of the way back toward 1. Example: reference R100 G120 B140 gives
    /// 0.833, 1.0 and 1.167, damped to 0.883, 1.0 and 1.117, so a blue of 200 becomes 179. A black
    /// reference leaves the gains as passed in. Pixels change only when all three gains lie
    /// strictly between 0.8 and 1.2, and the gains are still copied to the factor arguments either
    /// way.
    /// </summary>
    unsafe public Color BalanceWhite(MotionMap motionMap, byte[] pixels, int width, int height, ref double redFactor, ref double greenFactor, ref double blueFactor, ref double redGain, ref double greenGain, ref double blueGain) {
        int length = width * height * 3;
        Color reference = Color.FromArgb(255, 0, 0, 0);
        Color target = Color.FromArgb(255, 200, 200, 200);
        reference = EstimateReferenceColor(pixels, width, height);
        if (reference.R > 0 || reference.B > 0 || reference.G > 0) {
            double scale = (double)(target.R + target.G + target.B) / (double)(reference.R + reference.G + reference.B);
            redGain = scale * reference.R / target.R;
            greenGain = scale * reference.G / target.G;
            blueGain = scale * reference.B / target.B;
            redGain = ((redGain - 1) * 0.7) + 1;
            greenGain = ((greenGain - 1) * 0.7) + 1;
            blueGain = ((blueGain - 1) * 0.7) + 1;
        }
        if ((redGain > 0.8 && redGain < 1.2) && (greenGain > 0.8 && greenGain < 1.2) && (blueGain > 0.8 && blueGain < 1.2)) {
            fixed (byte* start = pixels) {
                for (int index = 0; index < length; index += 3) {
                    byte blue = *(start + index);
                    byte green = *(start + index + 1);
                    byte red = *(start + index + 2);
                    double newBlue = blue;
                    newBlue /= blueGain;
                    // A gain below 1 brightens the channel, so the result is capped at 255 before
                    // the byte cast.
                    if (newBlue > 255) {
                        newBlue = 255;
                    }
                    blue = (byte)newBlue;
                    double newGreen = green;
                    newGreen /= greenGain;
                    if (newGreen > 255) {
                        newGreen = 255;
                    }
                    green = (byte)newGreen;
                    double newRed = red;
                    newRed /= redGain;
                    if (newRed > 255) {
                        newRed = 255;
                    }
                    red = (byte)newRed;
                    *(start + index) = blue;
                    *(start + index + 1) = green;
                    *(start + index + 2) = red;
                }
            }
        }
        redFactor = redGain;
        greenFactor = greenGain;
        blueFactor = blueGain;
        return reference;
    }

    /// <summary>
    /// Applies one power curve to every byte, with gamma chosen so that midLevel maps to mid-grey.
    /// With midLevel 64 the gamma is about 0.50, so 64 becomes about 127 while 0 and 255 stay put.
    /// Trailing bytes that do not form a full triple are skipped.
    /// </summary>
    unsafe public static void ApplyGammaCorrection(byte[] pixels, byte midLevel) {
        int length = pixels.Length - pixels.Length % 3;
        // A zero midLevel would send Math.Log to negative infinity, so the method returns before
        // computing gamma.
        if (midLevel == 0) {
            return;
        }
        fixed (byte* start = pixels) {
            double level = (double)midLevel / 255.0;
            double gamma = Math.Log(0.5) / Math.Log(level);
            for (int index = 0; index < length; index += 3) {
                double blue = *(start + index);
                blue = 255 * Math.Pow(blue / 255.0, gamma);
                if (blue < 0) {
                    blue = 0;
                }
                else if (blue > 255) {
                    blue = 255;
                }
                *(start + index) = (byte)blue;
                double green = *(start + index + 1);
                green = 255 * Math.Pow(green / 255.0, gamma);
                if (green < 0) {
                    green = 0;
                }
                else if (green > 255) {
                    green = 255;
                }
                *(start + index + 1) = (byte)green;
                double red = *(start + index + 2);
                red = 255 * Math.Pow(red / 255.0, gamma);
                if (red < 0) {
                    red = 0;
                }
                else if (red > 255) {
                    red = 255;
                }
                *(start + index + 2) = (byte)red;
            }
        }
    }

    /// <summary>
    /// Stretches each channel linearly so its given min maps to 0 and its given max to 255, and
    /// clamps values outside that range. Example: blueMin 20 and blueMax 220 give a scale of 1.275,
    /// so a blue of 120 becomes 127. Returns the per-pixel average of ColorConverter.GetBrightness
    /// applied to the signed per-channel changes, rounded by adding 0.5 and truncating.
    /// </summary>
    static unsafe public int NormalizeLevels(int redMin, int redMax, int greenMin, int greenMax, int blueMin, int blueMax, byte[] pixels, int width, int height, int stride) {
        double totalChange = 0;
        double blueScale = 255.0 / (blueMax - blueMin);
        double greenScale = 255.0 / (greenMax - greenMin);
        double redScale = 255.0 / (redMax - redMin);
        fixed (byte* start = pixels) {
            for (int row = 0; row < height; row++) {
                byte* pixel = start + row * stride;
                for (int column = 0; column < width; column++) {
                    byte blue = *pixel;
                    byte green = *(pixel + 1);
                    byte red = *(pixel + 2);
                    double newBlue = blueScale * (blue - blueMin);
                    double newGreen = greenScale * (green - greenMin);
                    double newRed = redScale * (red - redMin);
                    if (newBlue < 0) {
                        newBlue = 0;
                    }
                    else if (newBlue > 255) {
                        newBlue = 255;
                    }
                    if (newGreen < 0) {
                        newGreen = 0;
                    }
                    else if (newGreen > 255) {
                        newGreen = 255;
                    }
                    if (newRed < 0) {
                        newRed = 0;
                    }
                    else if (newRed > 255) {
                        newRed = 255;
                    }
                    totalChange += ColorConverter.GetBrightness((int)(newRed - red), (int)(newGreen - green), (int)(newBlue - blue), 0);
                    *pixel = (byte)newBlue;
                    *(pixel + 1) = (byte)newGreen;
                    *(pixel + 2) = (byte)newRed;
                    pixel += 3;
                }
            }
            totalChange /= height * width;
        }
        return (int)(totalChange + 0.5);
    }
}
