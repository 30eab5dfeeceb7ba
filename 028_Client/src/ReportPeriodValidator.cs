/*
 * Checks a report period and a zone count and builds a localized message for the user. TryValidate
 * runs the period check and the zone check and returns true when either one fails. When both fail,
 * the zone message is added after the period message, separated by a blank line.
 */
using System;
using System.Text;
using Localization;

class ReportPeriodValidator
{
    private readonly DateTime _startTime;
    private readonly DateTime _endTime;
    private readonly int _zonesCount;
    private string _message;

    public ReportPeriodValidator(DateTime startTime, DateTime endTime, int zonesCount = 0)
    {
        _message = string.Empty;
        _startTime = startTime;
        _endTime = endTime;
        _zonesCount = zonesCount;
    }

    public bool TryValidate(out string message)
    {
        var isStepInvalid = IsStepInvalid();
        var isZonesEmpty = IsZonesEmpty();
        message = _message;
        // The non-short-circuit | makes sure both checks run, so both messages are collected even
        // when the period has already failed.
        return isStepInvalid | isZonesEmpty;
    }

    public bool IsStepInvalid()
    {
        if (IsStartAfterEnd())
        {
            return true;
        }

        var timeSpan = _endTime - _startTime;
        // A period is accepted from 1 hour to 31 days inclusive; for example, 30 minutes or 32
        // days fails.
        if (timeSpan.TotalHours < 1 || timeSpan.TotalDays > 31)
        {
            _message = LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.MessageStepError");
            return true;
        }

        return false;
    }

    public bool IsStartAfterEnd()
    {
        if (_startTime > _endTime)
        {
            _message = LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime");
            return true;
        }

        return false;
    }

    private bool IsZonesEmpty()
    {
        // zonesCount defaults to 0, so the zone check fails unless a count is passed in.
        if (_zonesCount != 0)
        {
            return false;
        }

        var sb = new StringBuilder(_message);
        if (_message != string.Empty)
        {
            sb.Append(Environment.NewLine + Environment.NewLine);
        }

        sb.Append(LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.MessageEmptyZones"));
        _message = sb.ToString();
        return true;
    }
}
