/*
 * Describes the numeric range of one setting: id, access text, current value, Min, Max and Step as
 * longs, and a HasSettings flag. The value constructor, the copy constructor (which first runs the
 * value constructor through this()) and the list constructor all start from the defaults that
 * Parse sets. HasSettings is true for items built from values; for parsed items it becomes true
 * only once a rangemin, rangemax or rangestep argument arrives.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     RangeItem class for loading range info from OsXmlTask.
	///   </para>
	/// </summary>
	[ComVisible(true)]
	public class RangeItem
	{
		// ----- Public Methods and Initializers -----

		// Create just a RangeItem with the specified parameters.
		public RangeItem(
			String a_strId = null,
			long a_lMin = Int64.MinValue,
			long a_lMax = Int64.MaxValue,
			long a_lStep = 1)
		{
			// Parse(null) only resets to defaults; the parameters then overwrite them, and
			// HasSettings ends true even when every parameter is left at its default.
			Parse(null);
			Id = a_strId;
			Min = a_lMin;
			Max = a_lMax;
			Step = a_lStep;
			Access = null;
			ValueCurrent = null;
			
			HasSettings = true;
		}



		// COPY constructor.  Very nearly an exact clone.
		public RangeItem(
			RangeItem a_rangeitem)
			: this()
		{
			// this() has already run the value constructor, so a null source yields Id null, the
			// full Int64 range, step 1 and HasSettings true.
			if (a_rangeitem == null)
			{
				return;
			}

			// String.Clone returns the same instance, so the copy shares these strings; strings
			// are immutable, so neither item can change them under the other.
			Id = (a_rangeitem.Id == null) ? (null) : ((String)a_rangeitem.Id.Clone());
			Access = (a_rangeitem.Access == null) ? (null) : ((String) a_rangeitem.Access.Clone());
			ValueCurrent = (a_rangeitem.ValueCurrent == null) ? (null) : ((String) a_rangeitem.ValueCurrent.Clone());
			
			Min = a_rangeitem.Min;
			Max = a_rangeitem.Max;
			Step = a_rangeitem.Step;
			HasSettings = a_rangeitem.HasSettings;
		}



		public RangeItem(
			List<Argument> a_listArgs)
		{
			// Parse gives a null list the defaults, with HasSettings false, but does not log it,
			// so the log entry is written here.
			if (a_listArgs == null)
			{
				OsLog.WriteMessage(
					"Null argument: a_listArgs");
			}

			Parse(a_listArgs);
		}
			



		/// <summary>
		/// Example: Id "gain", ValueCurrent "5", Access "rw", Min 0, Max 10, Step 1 gives
		/// "{gain,(5),[rw],0,10,1,}", trailing comma included.
		/// </summary>
		public override String ToString()
		{
			String strResult = "{" + Id;

			if (ValueCurrent != null)
			{
				strResult += ",(" + ValueCurrent + ")";
			}

			if (Access != null)
			{
				strResult += ",[" + Access.ToString() + "]";
			}
			
			strResult += "," + Min.ToString()
				+ "," + Max.ToString()
				+ "," + Step.ToString()
				+ ",}";

			return strResult;
		}



		// ---------- Public Properties ----------

		public String Id
		{
			get; set;
		}

		public String Access
		{
			get; set;
		}

		public String ValueCurrent
		{
			get; set;
		}

		public long Min
		{
			get; set;
		}

		public long Max
		{
			get; set;
		}

		public long Step
		{
			get; set;
		}

		public bool HasSettings
		{
			get; set;
		}

		
		// ---------- Private Members ----------

		private void Parse(
			List<Argument> a_listArgs)
		{
			Id = null;
			Access = null;
			ValueCurrent = null;
			Min = Int64.MinValue;
			Max = Int64.MaxValue;
			Step = 1;
			HasSettings = false;

			if (a_listArgs == null)
			{
				return;
			}

			foreach (Argument argIter in a_listArgs)
			{
				if (argIter.Value == null)
				{
					OsLog.WriteMessage(
						"Missing argument value: "
						+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
					continue;
				}

				switch (argIter.Name)
				{
					case "id":
						Id = argIter.Value;
						break;

					case "access":
						Access = argIter.Value;
						break;

					case "rangemin":
						// FromLong is handed the current value. HasSettings turns true on any one
						// of the three range arguments, even if the other two keep their defaults.
						Min = argIter.FromLong(Min);
						HasSettings = true;
						break;

					case "rangemax":
						Max = argIter.FromLong(Max);
						HasSettings = true;
						break;

					case "rangestep":
						Step = argIter.FromLong(Step);
						HasSettings = true;
						break;

					default:
						OsLog.WriteDebugMessage(
							"Unexpected argument: "
							+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
						break;
				}
			}
		}

	}	// End of class RangeItem
}
