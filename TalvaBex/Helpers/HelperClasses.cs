/*
 * Small UI helpers: enums for check box style and render mode, image loading from a URI,
 * conversion from Celsius, and a messenger recipient. The recipient keeps the positions of active
 * streams and computes grid cells to render alongside a given stream.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection.Metadata;
using TalvaBex.Settings;
using CommunityToolkit.Mvvm.Messaging;
using TalvaBex.Messages;
using OpenTK;
using TalvaBex.RenderManagers;
using System.Linq;

namespace TalvaBex.Helpers
{
    public enum CheckBoxType
    {
        CheckBox = 0,
        OrangeRectangle
    }

	public enum RenderType
	{
		Auto = 0,
		Avangard = 1,
        Temperature = 2
    }

	/// <summary>
	/// Media utils
	/// </summary>
	public class MediaUtils
	{
		public static ImageSource GetImage(string uri)
		{
			// Accepts both relative and absolute URIs; a string that cannot be parsed makes the
			// Uri constructor throw.
			return new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute));
		}
	}

	public class UnitsHelper
	{
		public static double FromCelsiusTo(double value, TemperatureUnits units)
		{
			// Units other than Celsius and Fahrenheit return the input unchanged. Example: 100 °C
			// gives 100 × 1.8 + 32 = 212 °F.
			double result = value;
			switch (units)
			{
				case TemperatureUnits.Celsius:
					result = value;
					break;
				case TemperatureUnits.Fahrenheit:
					result = (value * 1.8) + 32;
					break;
			}
			return result;
		}
	}

	public class RenderedImagesAreasHelper : IRecipient<ActiveStreamsChangedMessage>
	{
		public ISet<MatrixLineColumnPack> GetRenderedImagesAreas(MatrixLineColumnPack currentStream)
		{
			var set = new HashSet<MatrixLineColumnPack>();
			for (int i = 1; i <= currentStream.Count; i++)
			{
				foreach (var stream in activeStreams)
				{
					if (currentStream.Contains(stream))
						continue;

					var line = 1;
					var column = 1;

					if (stream.Line > 0)
					{
						if (currentStream.Line == 0 && currentStream.Column == stream.Column)
						{
							line = stream.Line * i;
						}
					}
					else
					{
						if (currentStream.Column == 0 && currentStream.Line == stream.Line)
						{
							column = stream.Column * i;
						}
					}

					var newLineColumn = new MatrixLineColumnPack()
					{
						Line = line,
						Column = column
					};

					if (currentStream.Contains(newLineColumn))
						continue;

                    if (newLineColumn.Column > MainViewRenderManager.GridSize)
                        continue;

					set.Add(newLineColumn);
				}
			}
			return set;
		}

		public void Receive(ActiveStreamsChangedMessage message)
		{
			// Replaces the whole set on each message. Until the first message arrives the set is
			// empty, so GetRenderedImagesAreas returns an empty set.
			activeStreams = message.Value.NotClosedAndOpenedStreams.Select(x => x.LineColumnSetting).ToHashSet();
		}

		private ISet<MatrixLineColumnPack> activeStreams = new HashSet<MatrixLineColumnPack>();
	}
}
