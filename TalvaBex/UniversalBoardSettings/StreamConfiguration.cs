/*
 * Describes one stream of an analog module as a list of named parameters, plus attached
 * frame-processing, calibration and filter objects. Stream-level properties read and write
 * particular parameters found by name, and fall back to false or zero when a parameter is missing
 * or unreadable. PC-side and board-side frame processing are kept mutually exclusive. Each change
 * to them or to the frame configuration ORs a flag into ChangedConfigurationData, recording which
 * group of settings changed. Frame size comes from the frame configuration's PCM array when
 * PC-side processing is on, and from the stream's width and height parameters otherwise.
 */
using TalvaBex.Calibration;
using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.Settings;
using System;
using System.Collections.Generic;
using System.Text;

namespace TalvaBex.UniversalBoardSettings;

public class StreamConfiguration : List<StreamConfigurationItem>
{
    /// <summary>
    /// Maps a module ID to a display name. It is filled by the parameterless constructor, which
    /// every other constructor chains to.
    /// </summary>
    private readonly Dictionary<int, string> UniversalBoardsNames;

    private FrameConfiguration frameConfiguration;

    public int AnalogModuleId { get; set; }

    public int StreamId { get; set; }

    /// <summary>
    /// Flags only accumulate through |= here; nothing in this class clears them.
    /// </summary>
    public ChangedConfigurationFilesData ChangedConfigurationData { get; set; }

    public List<string> FrameConfigurationsNames { get; set; }

    public bool EnablePcSideFrameProcessing
    {
        get
        {
            var res = false;
            try
            {
                // A missing parameter makes the name indexer return null, so the access throws.
                // That case and any failed cast are caught, and the property reads false.
                if (this[BoardConfigurationsHelper.ConfigKeyStreamEnableFrameProcessing].ParameterType == BoardConfigurationsHelper.ConfigBooleanDataType)
                {
                    res = (bool)this[BoardConfigurationsHelper.ConfigKeyStreamEnableFrameProcessing].GetValue();
                }
            }
            catch
            {
            }

            return res;
        }

        set
        {
            // There is no try here, so a missing parameter throws to the caller. Turning PC-side
            // processing on switches board-side off. The nested setter runs with false, so it
            // never calls back into this setter and the two cannot loop.
            this[BoardConfigurationsHelper.ConfigKeyStreamEnableFrameProcessing].SetValue(value);
            if (EnableBoardSideFrameProcessing & value)
            {
                EnableBoardSideFrameProcessing = false;
            }

            // Set on every assignment, including false and unchanged values.
            this.ChangedConfigurationData |= ChangedConfigurationFilesData.FrameProcessingSettings;
        }
    }

    public bool EnableBoardSideFrameProcessing
    {
        get
        {
            var res = false;
            try
            {
                if (this[BoardConfigurationsHelper.ConfigKeyStreamEnableInBoardFrameProcessing].ParameterType ==
                    BoardConfigurationsHelper.ConfigBooleanDataType)
                {
                    res = (bool)this[BoardConfigurationsHelper.ConfigKeyStreamEnableInBoardFrameProcessing].GetValue();
                }
            }
            catch
            {
            }

            return res;
        }

        set
        {
            // Unlike the PC-side setter, failures here are swallowed, including a missing
            // parameter, and then no flag is set.
            try
            {
                this[BoardConfigurationsHelper.ConfigKeyStreamEnableInBoardFrameProcessing].SetValue(value);
                if (EnablePcSideFrameProcessing & value)
                {
                    EnablePcSideFrameProcessing = false;
                }

                // A different flag from the PC-side setter. When this call also switched PC-side
                // off, that nested setter has already added FrameProcessingSettings.
                this.ChangedConfigurationData |= ChangedConfigurationFilesData.OtherStreamSettings;
            }
            catch
            {
            }
        }
    }

    public string SelectedFrameConfigurationName
    {
        get
        {
            // Reports the empty name whenever both processing modes are off, even if a frame
            // configuration is attached.
            if (FrameConfiguration == null || (!EnablePcSideFrameProcessing && !EnableBoardSideFrameProcessing))
            {
                return FrameConfigHelper.EmptyFrameProcessingConfigurationName;
            }
            else
            {
                return FrameConfiguration.Name;
            }
        }

        set
        {
            // Only toggles PC-side processing. The name is not stored and FrameConfiguration is
            // neither looked up nor changed, so the getter shows a real name only if a
            // configuration is already attached.
            if (string.IsNullOrEmpty(value) || value == FrameConfigHelper.EmptyFrameProcessingConfigurationName)
            {
                EnablePcSideFrameProcessing = false;
            }
            else
            {
                EnablePcSideFrameProcessing = true;
            }
        }
    }

    public string FrameConfigurationName
    {
        get
        {
            // Unlike SelectedFrameConfigurationName, this ignores whether any frame processing is
            // enabled.
            if (FrameConfiguration == null)
            {
                return FrameConfigHelper.EmptyFrameProcessingConfigurationName;
            }
            else
            {
                return FrameConfiguration.Name;
            }
        }
    }

    public string AnalogModuleName
    {
        get 
        {
            return GetBoardName(AnalogModuleId);
        }
    }

    public FrameConfiguration FrameConfiguration
    {
        get
        {
            return frameConfiguration;
        }

        set
        {
            // The change flag is raised only when the new value differs, so assigning the same
            // configuration again marks nothing.
            if (frameConfiguration != value)
            {
                frameConfiguration = value;
                ChangedConfigurationData |= ChangedConfigurationFilesData.FrameProcessingSettings;
            }
        }
    }

    public CalibrationStatesCollection CalibrationData { get; set; }

    public CalibrationStatus CalibrationStatus
    {
        get
        {
            // Null when no calibration data is attached.
            CalibrationStatus res = null;
            if (CalibrationData != null)
            {
                res = CalibrationData.CalibrationStatus;
            }

            return res;
        }
    }

    public FilterSettings FilterSettings { get; set; }

    public int FrameWidth
    {
        get
        {
            var width = 0;
            try
            {
                // For example, with PC-side processing on and a PCM array sized [32, 16], the
                // width is 32. With it off, the width comes from the stream width parameter. A
                // missing or unreadable parameter is caught and gives 0.
                if (EnablePcSideFrameProcessing)
                {
                    if (FrameConfiguration != null)
                    {
                        width = FrameConfiguration.PCM.GetLength(0);
                    }
                }
                else
                {
                    width = Convert.ToInt32(this[BoardConfigurationsHelper.ConfigKeyStreamWidth].GetValue());
                }
            }
            catch
            {
            }

            return width;
        }
    }

    public int FrameHeight
    {
        get
        {
            var height = 0;
            try
            {
                if (EnablePcSideFrameProcessing)
                {
                    if (FrameConfiguration != null)
                    {
                        // Height is the PCM array's second dimension, so the [32, 16] example
                        // gives 16.
                        height = FrameConfiguration.PCM.GetLength(1);
                    }
                }
                else
                {
                    height = Convert.ToInt32(this[BoardConfigurationsHelper.ConfigKeyStreamHeight].GetValue());
                }
            }
            catch
            {
            }

            return height;
        }
    }

    public IEnumerable<StreamConfigurationItem> Items
    {
        get
        {
            return this;
        }

        set
        {
            // Clears and refills this same list instance rather than replacing it.
            this.Clear();
            this.AddRange(value);
        }
    }

    public StreamConfiguration(string streamId) : this()
    {
        try
        {
            // For example, "2.7" gives module 2 and stream 7. Any other number of parts leaves
            // both at 0. "2.x" keeps module 2 and leaves the stream at 0, because the exception
            // comes after the first assignment.
            var values = streamId.Split('.');
            if (values.Length == 2)
            {
                this.AnalogModuleId = Convert.ToInt32(values[0]);
                this.StreamId = Convert.ToInt32(values[1]);
            }
        }
        catch
        {
        }
    }

    public StreamConfiguration(int analogModuleId, int streamId) : this()
    {
        this.AnalogModuleId = analogModuleId;
        this.StreamId = streamId;
    }

    public StreamConfiguration()
    {
        // A fixed mapping for module IDs 1 to 4; any other ID falls back in GetBoardName.
        UniversalBoardsNames = new Dictionary<int, string>
        {
            { 1, "ILPMA32xM32" },
            { 2, "Bimodal ActiveMatrix M1" },
            { 3, "Bimodal ActiveMatrix M2" },
            { 4, "ForceBall" }
        };
    }

    private string GetBoardName(int analogModuleId)
    {
        string boardName;
        string res;
        if (UniversalBoardsNames.TryGetValue(analogModuleId, out boardName))
        {
            res = boardName;
        }
        else
        {
            // Covers every unmapped ID, including the default 0 left by a failed string parse.
            res = "Unknown board";
        }

        return res;
    }

    public StreamConfigurationItem this[string name]
    {
        get
        {
            // Sits beside List's own integer indexer. It returns the first item whose name matches
            // exactly, or null.
            return Find(li => li.ParameterName == name);
        }
    }

    public override string ToString()
    {
        // Same block layout as BoardConfiguration.ToString, but without the timestamp header line.
        var dataStr = new StringBuilder();
        foreach (StreamConfigurationItem item in this)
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
}
