using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PlateRecognition.Client.Common
{
    /// <summary>
    /// The editor of McDateTimePicker's text: the format cut into blocks (a date or time part such as "dd" or "HH", or
    /// the literal text between them), one part selected at a time, changed by the arrows and the wheel or typed in
    /// digit by digit, and the picker's value shown in its text box.
    /// </summary>
    internal class BlockManager
    {
        private const string PartLetters = "yMdHhmstf";

        private sealed class Block
        {
            public string Pattern;
            public bool IsPart;
            public int Start;
            public int Length;
        }

        private readonly McDateTimePicker _picker;
        private readonly List<Block> _blocks = new List<Block>();
        private int _selected = -1;
        private string _typed = string.Empty;

        public BlockManager(McDateTimePicker picker, string format)
        {
            _picker = picker;
            var literal = new StringBuilder();
            for (int i = 0; i < format.Length;)
            {
                char c = format[i];
                if (PartLetters.IndexOf(c) < 0)
                {
                    literal.Append(c);
                    i++;
                    continue;
                }

                if (literal.Length > 0)
                {
                    _blocks.Add(new Block { Pattern = literal.ToString() });
                    literal.Clear();
                }

                int end = i;
                while (end < format.Length && format[end] == c)
                    end++;
                _blocks.Add(new Block { Pattern = format.Substring(i, end - i), IsPart = true });
                if (_selected < 0)
                    _selected = _blocks.Count - 1;
                i = end;
            }

            if (literal.Length > 0)
                _blocks.Add(new Block { Pattern = literal.ToString() });
            Render();
        }

        /// <summary>Shows the value in the text box, the selected part selected.</summary>
        public void Render()
        {
            var value = _picker.InternalValue;
            var builder = new StringBuilder();
            foreach (var block in _blocks)
            {
                block.Start = builder.Length;
                // A one-letter pattern alone would be a standard format: "%" makes it the custom part.
                builder.Append(block.IsPart
                    ? value.ToString(block.Pattern.Length == 1 ? "%" + block.Pattern : block.Pattern, CultureInfo.CurrentCulture)
                    : block.Pattern);
                block.Length = builder.Length - block.Start;
            }

            _picker._textBox.Text = builder.ToString();
            Select();
        }

        /// <summary>Selects the part under the caret (or the nearest part before it).</summary>
        public void ReSelect()
        {
            int caret = _picker._textBox.SelectionStart;
            for (int i = 0; i < _blocks.Count; i++)
            {
                if (_blocks[i].IsPart && _blocks[i].Start <= caret)
                    _selected = i;
            }

            _typed = string.Empty;
            Select();
        }

        public void Left()
        {
            Move(-1);
        }

        public void Right()
        {
            Move(1);
        }

        /// <summary>Adds delta of the selected part's unit (upDown), or sets the part to delta.</summary>
        public void Change(int delta, bool upDown)
        {
            if (_selected < 0)
                return;
            var value = _picker.InternalValue;
            try
            {
                _picker.Value = upDown ? Add(value, _blocks[_selected].Pattern[0], delta) : Set(value, _blocks[_selected].Pattern, delta);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Past the calendar's first or last date, or not a value of the part: the value stays.
            }

            Render();
        }

        /// <summary>A digit typed into the selected part; once the part's digits are all typed, the next part is selected.</summary>
        public void ChangeValue(int digit)
        {
            if (_selected < 0)
                return;
            var pattern = _blocks[_selected].Pattern;
            if (pattern[0] == 't' || pattern.Length > 2 && pattern[0] != 'y' && pattern[0] != 'f')
                return;
            _typed += digit.ToString(CultureInfo.InvariantCulture);
            Change(int.Parse(_typed, CultureInfo.InvariantCulture), false);
            int digits = pattern[0] == 'y' ? (pattern.Length <= 2 ? 2 : 4) : pattern[0] == 'f' ? pattern.Length : 2;
            if (_typed.Length >= digits)
                Move(1);
        }

        private void Move(int step)
        {
            for (int i = _selected + step; i >= 0 && i < _blocks.Count; i += step)
            {
                if (_blocks[i].IsPart)
                {
                    _selected = i;
                    break;
                }
            }

            _typed = string.Empty;
            Select();
        }

        private void Select()
        {
            if (_selected >= 0)
                _picker._textBox.Select(_blocks[_selected].Start, _blocks[_selected].Length);
        }

        private static DateTime Add(DateTime value, char part, int delta)
        {
            switch (part)
            {
                case 'y': return value.AddYears(delta);
                case 'M': return value.AddMonths(delta);
                case 'd': return value.AddDays(delta);
                case 'H':
                case 'h': return value.AddHours(delta);
                case 'm': return value.AddMinutes(delta);
                case 's': return value.AddSeconds(delta);
                case 't': return value.AddHours(12 * delta);
                default: return value.AddMilliseconds(delta);
            }
        }

        private static DateTime Set(DateTime value, string pattern, int number)
        {
            switch (pattern[0])
            {
                case 'y':
                    int year = pattern.Length <= 2 ? value.Year / 100 * 100 + number % 100 : number;
                    return new DateTime(year, value.Month, Math.Min(value.Day, DateTime.DaysInMonth(year, value.Month)), value.Hour, value.Minute, value.Second, value.Millisecond, value.Kind);
                case 'M':
                    return new DateTime(value.Year, number, Math.Min(value.Day, DateTime.DaysInMonth(value.Year, number)), value.Hour, value.Minute, value.Second, value.Millisecond, value.Kind);
                case 'd':
                    return new DateTime(value.Year, value.Month, number, value.Hour, value.Minute, value.Second, value.Millisecond, value.Kind);
                case 'H':
                    return new DateTime(value.Year, value.Month, value.Day, number, value.Minute, value.Second, value.Millisecond, value.Kind);
                case 'h':
                    return new DateTime(value.Year, value.Month, value.Day, number % 12 + (value.Hour >= 12 ? 12 : 0), value.Minute, value.Second, value.Millisecond, value.Kind);
                case 'm':
                    return new DateTime(value.Year, value.Month, value.Day, value.Hour, number, value.Second, value.Millisecond, value.Kind);
                case 's':
                    return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, number, value.Millisecond, value.Kind);
                default:
                    return value.AddMilliseconds(number - value.Millisecond);
            }
        }
    }
}
