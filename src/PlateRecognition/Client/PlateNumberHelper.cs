using PlateRecognition.Client.Report;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace PlateRecognition.Client
{
    /// <summary>
    /// Вспомогательный статический класс для форматирования
    /// строк автомобильных номеров
    /// </summary>
    internal static class PlateNumberHelper
    {
        /// <summary>
        /// Удалить пробелы из номера
        /// </summary>
        public static string RemoveSpaces(string plateText)
        {
            // Strips only the ASCII space; tabs and other whitespace stay in the result.
            return plateText
                .ToCharArray()
                .Where(charPlate => charPlate != ' ')
                .Aggregate(string.Empty, (current, charPlate) => current + charPlate.ToString());
        }

        /// <summary>
        /// Метод, который возвращает отформатированную строку государственного номера согласно заранее
        /// известному формату, внесенному в настройки autoPlateRecognition Service'а
        /// </summary>
        public static string GetFormattedPlateString(string plateText, string plateTextFormat)
        {
            //Если формат не задан, то выводим номер как есть
            if (string.IsNullOrEmpty(plateTextFormat)) return plateText;

            //Получаем формат
            string realPlateTextFormat = UnifyPlateTextFormat(plateTextFormat);

            //На всякий случай, если что-то подвело (что маловероятно)
            //возвращаем первоначальные данные
            if (plateText.Length != realPlateTextFormat.Length) return plateText;

            //Переводим в верхний регистр
            plateText = plateText.ToUpper();

            //Конвертируем, пример: 05CPOH04798 -> 05 CPOH 04798
            string convertedPlateText = string.Empty;
            // Null until the first character is seen, so no space is ever put before the first
            // group.
            bool? isCurrentCharNumeric = null;
            for (int i = 0; i < plateText.Length; i++)
            {
                var currentPlateChar = plateText[i];
                //Если данный символ цифровой
                var isTextNumeric = char.IsNumber(realPlateTextFormat[i]);

                // A space goes in wherever the format switches between digit and non-digit
                // positions, e.g. format 00xxxx00000 turns 05CPOH04798 into 05 CPOH 04798.
                if (isCurrentCharNumeric != null &&
                    isCurrentCharNumeric != isTextNumeric)
                {
                    convertedPlateText += " ";
                }

                isCurrentCharNumeric = isTextNumeric;
                convertedPlateText += currentPlateChar.ToString();
            }

            //Конвертируем пробелы, указанные в пользовательском формате
            for (int i = 0; i < plateTextFormat.Length; i++)
            {
                // Here i indexes the raw user format, which still contains its '|' and '-'
                // markers, not the unified one.
                if (plateTextFormat[i] == '|' || plateTextFormat[i] == '-')
                {
                    // Adds the spaces already inserted before position i so that i maps onto the
                    // spaced text.
                    int index = convertedPlateText.Where((t, j) => t == ' ' && j < i).Count() + i;
                    // Skips the insert when a space from the digit/letter split is already there,
                    // so separators never double.
                    if (convertedPlateText[index] != ' ')
                    {
                        convertedPlateText = convertedPlateText.Insert(index, " ");
                    }
                }
            }

            return convertedPlateText;
        }

        /// <summary>
        /// Проверяет, содержит ли строка символы, отличные от цифр
        /// </summary>
        public static bool IsTextNumeric(string str)
        {
            // Matches any non-digit, so this returns true when the text is NOT purely numeric, the
            // opposite of what the name suggests.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]");
            return reg.IsMatch(str);
        }

        private static string UnifyPlateTextFormat(string plateTextFormat)
        {
            // A format with '_' is taken as a prefix plus a body, and only the part after the last
            // '_' is used; separators and 'x' are not normalised in this branch.
            if (plateTextFormat.Contains('_'))
            {
                //Обрезаем префикс
                int begin = plateTextFormat.LastIndexOf('_') + 1;
                // LastIndexOf is at least 0 here because '_' was found, so begin is at least 1.
                if (begin < 0) return plateTextFormat;
                plateTextFormat = plateTextFormat.Substring(begin);
            }
            else
            {
                //Приводим в стандартный вид
                plateTextFormat = plateTextFormat.ToLower();
                plateTextFormat = plateTextFormat.Replace("|", string.Empty);
                plateTextFormat = plateTextFormat.Replace("-", string.Empty);
                // 'x' marks a digit slot: after this a format such as "xx|xxxx" becomes "000000",
                // and the length must match the plate text.
                plateTextFormat = plateTextFormat.Replace("x", "0");
            }

            return plateTextFormat;
        }
    }
}
