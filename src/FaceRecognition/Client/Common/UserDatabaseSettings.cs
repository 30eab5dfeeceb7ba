/*
 * Stores two user-database settings, whether the unrecognizable-faces notification was closed and
 * a count of such faces, and turns them into text and back. ToString writes the values in the line
 * order that FromLines expects, so text saved by one can be read back by the other.
 */
#region

using System;

#endregion

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// Immutable settings that round-trip through ToString and FromLines as two "Key:value" lines.
    /// </summary>
    internal sealed class UserDatabaseSettings
    {
        private readonly bool _wasUnrecognizableFacesNotificationClosed;
        private readonly int _unrecognizableFacesCount;

        public UserDatabaseSettings(bool wasUnrecognizableFacesNotificationClosed, int unrecognizableFacesCount)
        {
            _wasUnrecognizableFacesNotificationClosed = wasUnrecognizableFacesNotificationClosed;
            _unrecognizableFacesCount = unrecognizableFacesCount;
        }

        public bool WasUnrecognizableFacesNotificationClosed => _wasUnrecognizableFacesNotificationClosed;
        public int UnrecognizableFacesCount => _unrecognizableFacesCount;

        /// <summary>
        /// The default is notification not closed and a count of zero.
        /// </summary>
        public static UserDatabaseSettings GetDefaultSettigns()
        {
            return new UserDatabaseSettings(false, 0);
        }

        /// <summary>
        /// Only the part after the colon is read, and the key name is not checked. Any failure
        /// throws ArgumentOutOfRangeException, including a value that itself contains a colon.
        /// </summary>
        public static UserDatabaseSettings FromLines(string[] lines)
        {
            // Lines after the second are ignored. A null array throws NullReferenceException, not
            // ArgumentOutOfRangeException.
            if (lines.Length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(lines), "Too few lines in UserDatabaseSettings");
            }
            // "NotificationClosed:True" splits into two parts. A line with no colon gives one part
            // and is rejected.
            var notificationClosedString = lines[0].Split(new[] {':'});
            if (notificationClosedString.Length != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(lines),
                    "Failed to parse NotificationClosed:");
            }
            bool notificationClosed;
            // The text must be "true" or "false" in any letter case, which matches the "True" or
            // "False" that ToString writes.
            if (!Boolean.TryParse(notificationClosedString[1], out notificationClosed))
            {
                throw new ArgumentOutOfRangeException(nameof(lines), "Failed to parse NotificationClosed:");
            }
            var unrecognizableFacesString = lines[1].Split(new[] { ':' });
            if (unrecognizableFacesString.Length != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(lines),
                    "Failed to parse UnrecognizableFaces:");
            }
            int unrecognizableFaces;
            // Negative counts are accepted, such as "UnrecognizableFaces:-3". Numbers outside the
            // Int32 range fail and throw.
            if (!Int32.TryParse(unrecognizableFacesString[1], out unrecognizableFaces))
            {
                throw new ArgumentOutOfRangeException(nameof(lines), "Failed to parse UnrecognizableFaces:");
            }
            return new UserDatabaseSettings(notificationClosed, unrecognizableFaces);
        }

        /// <summary>
        /// Writes the exact format that FromLines reads back.
        /// </summary>
        public override string ToString()
        {
            // For example, (true, 4) gives "NotificationClosed:True", a newline, then
            // "UnrecognizableFaces:4".
            return $"NotificationClosed:{_wasUnrecognizableFacesNotificationClosed}{Environment.NewLine}" +
                   $"UnrecognizableFaces:{_unrecognizableFacesCount}";
        }
    }
}
