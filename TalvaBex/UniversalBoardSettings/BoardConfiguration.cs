/*
 * Holds a board's settings as an ordered list of named parameters, each storing its value, limits,
 * unit, group and type as text. BoardConfiguration wraps the list with add, remove, lookup by
 * position or name, and enumeration, and renders the whole set as blocks of key=value lines.
 * BoardConfigurationItem converts between the stored text and typed values. It picks the
 * conversion by comparing ParameterType with the type names in BoardConfigurationsHelper, so
 * ParameterType must be set before GetValue or SetValue gives a result.
 */
using TalvaBex.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TalvaBex.UniversalBoardSettings;

public class BoardConfiguration : IEnumerable<BoardConfigurationItem>
{
    private readonly List<BoardConfigurationItem> listConfigurationItems;

    public BoardConfiguration()
    {
        listConfigurationItems = new List<BoardConfigurationItem>();
    }

    public void Add(BoardConfigurationItem item)
    {
        listConfigurationItems.Add(item);
    }

    public void Remove(BoardConfigurationItem item)
    {
        listConfigurationItems.Remove(item);
    }

    public void Clear()
    {
        listConfigurationItems.Clear();
    }

    public IEnumerable<BoardConfigurationItem> Items
    {
        get
        {
            return listConfigurationItems;
        }

        set
        {
            // Replacing the contents clears and refills the same list instance, so references
            // obtained earlier from the Items getter see the new items.
            listConfigurationItems.Clear();
            listConfigurationItems.AddRange(value);
        }
    }

    public BoardConfigurationItem this[int index]
    {
        get
        {
            return listConfigurationItems[index];
        }
    }

    public BoardConfigurationItem this[string name]
    {
        get
        {
            // Uses ordinal, case-sensitive string equality and returns the first match, or null
            // when no item has that name.
            return listConfigurationItems.Find(li => li.ParameterName == name);
        }
    }

    public override string ToString()
    {
        var dataStr = new StringBuilder();
        // The header stamps the current local time, formatted with the current culture. Each item
        // then becomes seven key=value lines followed by a blank separator line.
        dataStr.AppendLine("#Settings (loaded by PC " + DateTime.Now.ToString() + ")");
        foreach (BoardConfigurationItem item in listConfigurationItems)
        {
            dataStr.AppendLine("name=" + item.ParameterName);
            dataStr.AppendLine("units=" + item.MeasureUnitName);
            dataStr.AppendLine("type=" + item.ParameterType);
            dataStr.AppendLine("maxValue=" + item.ParameterMaxValue);
            dataStr.AppendLine("minValue=" + item.ParameterMinValue);
            dataStr.AppendLine("value=" + item.ParameterValue);
            dataStr.AppendLine("group=" + item.ParameterGroupName);
            dataStr.AppendLine();
        }

        return dataStr.ToString();
    }

    public IEnumerator<BoardConfigurationItem> GetEnumerator()
    {
        return listConfigurationItems.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return listConfigurationItems.GetEnumerator();
    }
}

public class BoardConfigurationItem
{
    public BoardConfigurationItem(string parameterName)
    {
        // Only the name is fixed here; every other field stays null until assigned.
        this.ParameterName = parameterName;
    }

    public string ParameterName { get; private set; }

    public string ParameterGroupName { get; set; }

    public string MeasureUnitName { get; set; }

    public string ParameterType { get; set; }

    public string ParameterValue { get; set; }

    public string ParameterMinValue { get; set; }

    public string ParameterMaxValue { get; set; }

    public object GetValue()
    {
        // A conversion failure, an unrecognised ParameterType, or boolean text other than "0" or
        // "1" leaves res null, so callers get null instead of an exception.
        object res = null;
        try
        {
            if (ParameterType == BoardConfigurationsHelper.ConfigBooleanDataType)
            {
                if (ParameterValue == "0")
                    res = false;
                else if (ParameterValue == "1")
                    res = true;
            }
            else if (ParameterType == BoardConfigurationsHelper.ConfigFloatDataType)
            {
                // Invariant culture makes "2.5" parse to 2.5f whatever the machine's locale.
                res = Convert.ToSingle(ParameterValue, CultureInfo.InvariantCulture);
            }
            else if (ParameterType == BoardConfigurationsHelper.ConfigSequenceDataType)
            {
                // A sequence is stored as dot-separated parts, and empty parts are dropped, so
                // "1..2." yields {"1", "2"}.
                res = ParameterValue.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else if (ParameterType == BoardConfigurationsHelper.ConfigStringDataType)
            {
                res = ParameterValue;
            }
            else if (ParameterType == BoardConfigurationsHelper.ConfigUintDataType)
            {
                // Text such as "-1" or "abc" throws inside the try, so the result stays null.
                res = Convert.ToUInt32(ParameterValue);
            }
        }
        catch
        {
        }

        return res;
    }

    /// <summary>
    /// Unlike GetValue, conversion errors reach the caller here, and an unrecognised ParameterType
    /// leaves ParameterValue unchanged.
    /// </summary>
    public void SetValue(object parameterValue)
    {
        if (ParameterType == BoardConfigurationsHelper.ConfigBooleanDataType)
        {
            // Stored as "1" or "0", the only two texts GetValue maps back to a boolean.
            var v = Convert.ToBoolean(parameterValue);
            if (v)
                this.ParameterValue = "1";
            else
                this.ParameterValue = "0";
        }
        else if (ParameterType == BoardConfigurationsHelper.ConfigFloatDataType)
        {
            float f = Convert.ToSingle(parameterValue, CultureInfo.InvariantCulture);
            this.ParameterValue = f.ToString(CultureInfo.InvariantCulture);
        }
        else if (ParameterType == BoardConfigurationsHelper.ConfigSequenceDataType)
        {
            // Expects a string[] with at least one element. For example, {"1", "2", "3"} becomes
            // "1.2.3", which GetValue splits back apart.
            string[] vals = (string[])parameterValue;
            string joined = vals[0];
            for (int i = 1; i < vals.Length; i++)
            {
                joined += "." + vals[i];
            }

            this.ParameterValue = joined;
        }
        else if (ParameterType == BoardConfigurationsHelper.ConfigStringDataType)
        {
            this.ParameterValue = (string)parameterValue;
        }
        else if (ParameterType == BoardConfigurationsHelper.ConfigUintDataType)
        {
            // For example, 7 is stored as "7", the form GetValue parses back.
            this.ParameterValue = Convert.ToUInt32(parameterValue).ToString();
        }
    }
}
