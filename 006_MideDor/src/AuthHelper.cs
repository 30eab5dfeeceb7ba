/*
 * Produces the two values the camera login form expects. EncodeCredentials keeps at most 8
 * characters of the user name and 8 of the password, joins them with a colon, shifts each ASCII
 * byte by an amount that depends on its position, and URI-escapes the result. GenerateCookieValue
 * builds a random string of 15 numbers, and both values go into the same login request.
 */
using System;
using System.Text;

class AuthHelper
{
    /// <summary>
    /// Обертка над кодированием в формате ВидеоСервер
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public static string EncodeCredentials(string userName, string password)
    {
        string a = userName.Substring(0, Math.Min(8, userName.Length)) + ":" + password.Substring(0, Math.Min(8, password.Length));
        byte[] d = Encoding.ASCII.GetBytes(a);
        byte[] ar = new byte[d.Length];
        int j = 0;
        for (int i = 0; i < d.Length; i++)
        {
            // j runs 1,2,3,4,5,0 and then repeats, so across each six-byte cycle the net shifts
            // after adding j are -4, +6, +1, +7, 0 and +2. For example, 'a' (97) in the first
            // position becomes 93.
            j++;
            if (j == 6)
            {
                j = 0;
            }
            int shift;
            switch (j)
            {
                case 0:
                    shift = d[i] + 2;
                    break;
                case 2:
                    shift = d[i] + 4;
                    break;
                case 3:
                    shift = d[i] - 2;
                    break;
                case 4:
                    shift = d[i] + 3;
                    break;
                default:
                    shift = d[i] - 5;
                    break;
            }
            ar[i] = (byte)(shift + j);
        }
        string s = Encoding.ASCII.GetString(ar);
        return Uri.EscapeUriString(s);
    }

    /// <summary>
    /// Самодельный генератор cookie-файла
    /// </summary>
    /// <returns></returns>
    public static string GenerateCookieValue()
    {
        string cookie = String.Empty;
        // Concatenates the text of 15 values returned by RandomSource.NextRandom(0, 9).
        for (int i = 0; i < 15; i++)
        {
            int randomChar = RandomSource.NextRandom(0, 9);
            cookie += randomChar.ToString();
        }
        return cookie;
    }
}
