using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.DriverForms
{
	/// <summary>
	/// This adds a few controls to the "Preview Control"
	/// </summary>
	[ComVisible(true)]
	public class DriverPreviewControl : PreviewControl,
		IDriverControlMultipleRange, IDriverControlMultipleValue, IDriverControlMultiple, IDriverControlWindows
	{
		#region Fields: private

		/// <summary>Array of settings associated with this PreviewControl</summary>
		private ArrayList m_arraylistSettings = new ArrayList();

		/// <summary>Whether or not the Settings Names have been initialized</summary>
		private bool m_blSettingsNamesInitialized;

		/// <summary>Whether or not updating from driver</summary>
		private bool m_blUpdatingFromDriver;

		/// <summary>Whether or not rotate-able</summary>
		private bool m_blFlipable;

		/// <summary>Stored step size of frame</summary>
		private int m_iFrameStep = -1;

		/// <summary>Last angle sent, when selection that wasn't from driver changed</summary>
		private int m_iLastAngleUser;

		/// <summary>Last angle sent, when selection from driver changed</summary>
		private int m_iLastAngleDrv;

		/// <summary>Defines the last rectangle sent for the current selection from a user</summary>
		private Rectangle m_rectLastSentUser = Rectangle.Empty;

		/// <summary>Defines the last rectangle sent for the current selection from a driver</summary>
		private Rectangle m_rectLastSentDrv = Rectangle.Empty;

		/// <summary>The toolstrip button that when clicked, toggles rotation</summary>
		private DriverToolStripButton m_drivertoolstripbuttonRotate;

		/// <summary>The toolstrip button that when clicked, centers the selected frame</summary>
		private DriverToolStripButton m_drivertoolstripbuttonCenter;

		/// <summary>The toolstrip button that when clicked, zooms in on the preview image</summary>
		private DriverToolStripButton m_drivertoolstripbuttonZoomIn;

		/// <summary>The toolstrip button that when clicked, zooms out of the preview image</summary>
		private DriverToolStripButton m_drivertoolstripbuttonZoomOut;

		/// <summary>The numeric up/down spinbox for the X offset</summary>
		private DriverNumericUpDown m_drivernumericupdownX;

		/// <summary>The numeric up/down spinbox for the Y offset</summary>
		private DriverNumericUpDown m_drivernumericupdownY;

		/// <summary>The numeric up/down spinbox for the width</summary>
		private DriverNumericUpDown m_drivernumericupdownW;

		/// <summary>The numeric up/down spinbox for the height</summary>
		private DriverNumericUpDown m_drivernumericupdownH;

		/// <summary>The numeric up/down spinbox for the angle</summary>
		private DriverNumericUpDown m_drivernumericupdownA;

		/// <summary>The SettingName (i.e. lexicon name) used for the frame's X value</summary>
		private string m_strSettingNameX;

		/// <summary>The SettingName (i.e. lexicon name) used for the frame's Y value</summary>
		private string m_strSettingNameY;

		/// <summary>The SettingName (i.e. lexicon name) used for the frame's width value</summary>
		private string m_strSettingNameW;

		/// <summary>The SettingName (i.e. lexicon name) used for the frame's height value</summary>
		private string m_strSettingNameH;

		/// <summary>The SettingName (i.e. lexicon name) used for the frame's angle</summary>
		private string m_strSettingNameA;

		/// <summary>The SettingName (i.e. lexicon name) used for the frame's ID</summary>
		private string m_strSettingNameFrameId = "windowtag";

		/// <summary>The SettingName (i.e. lexicon name) used for the image's max height</summary>
		private string m_strSettingNameMaxHeight = "imageheight";

		/// <summary>The SettingName (i.e. lexicon name) used for the image's max width</summary>
		private string m_strSettingNameMaxWidth = "imagewidth";

		/// <summary>The SettingName (i.e. lexicon name) used for the images resolution</summary>
		private string m_strSettingNameResolution = "imageresolutionx";

		/// <summary>The SettingName (i.e. lexicon name) used for the preview's unit</summary>
		private string m_strSettingNameUnits = "units";

		#endregion

		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		public DriverPreviewControl()
		{
		}

		#endregion

		#region Methods: public

		/// <summary>
		/// Updates the states of the associated buttons
		/// </summary>
		public void UpdateAssociatedControls()
		{
			if (KdsToolRotate != null)
			{
				// Rotating is offered only while the X spinbox exists and is enabled, input is
				// allowed, and the current frame can be flipped.
				bool blCanRotate = (m_drivernumericupdownX != null && m_drivernumericupdownX.Enabled);
				KdsToolRotate.Enabled = KdsAllowUserInput && blCanRotate && m_blFlipable;
			}
			if (KdsToolCenter != null)
			{
				KdsToolCenter.Enabled = KdsAllowUserInput;
			}
			if (KdsToolZoomIn != null)
			{
				// The zoom buttons ignore KdsAllowUserInput and follow only the 1 to 32 zoom
				// range.
				KdsToolZoomIn.Enabled = ZoomLevel < 32;
			}
			if (KdsToolZoomOut != null)
			{
				KdsToolZoomOut.Enabled = ZoomLevel > 1;
			}
		}

		/// <summary>
		/// Initializes the selection frames from the driver's list of windows
		/// </summary>
		/// <param name="a_strSettingName">The SettingName the windows belong to</param>
		/// <param name="a_listWindows">The windows to show as selection frames</param>
		public void Init(string a_strSettingName, List<Window> a_listWindows)
		{
			// The only null argument that throws is a null window list. Other settings return
			// before the list is used.
			if (a_listWindows == null)
			{
				OsLog.WriteMessage("Null argument: listWindows", 0);
				throw new ArgumentNullException();
			}

			// Only the frame id setting carries the windows
			if (string.IsNullOrEmpty(KdsSettingNameFrameId) || a_strSettingName != KdsSettingNameFrameId)
			{
				return;
			}

			// Old frames are cleared first, so each call replaces the set of frames instead of
			// adding to it.
			ClearSelections();
			foreach (Window window in a_listWindows)
			{
				// Each frame reports its changes through OnSelectionChanged, which keeps the
				// spinboxes and the driver in step.
				AddSelection(window.Id, new SelectionChangedEventHandler(OnSelectionChanged), new Rectangle(window.OffsetX, window.OffsetY, window.Width, window.Height), window.SkewAngle);
			}
		}

		/// <summary>
		/// Initializes the ranges of the frame from the driver
		/// </summary>
		/// <param name="a_rangeitem">The range of a setting</param>
		public void Init(RangeItem a_rangeitem)
		{
			if (a_rangeitem == null)
			{
				OsLog.WriteMessage("Null argument: a_rangeitem", 0);
				return;
			}
			if (string.IsNullOrEmpty(a_rangeitem.Id))
			{
				return;
			}

			if (a_rangeitem.Id == m_strSettingNameX || a_rangeitem.Id == m_strSettingNameY)
			{
				CheckFrameStep((int)a_rangeitem.Step);
			}
			else if (a_rangeitem.Id == m_strSettingNameW)
			{
				CheckFrameStep((int)a_rangeitem.Step);
				WidthMax = (int)a_rangeitem.Max;
				WidthMin = (int)a_rangeitem.Min;
				// If no separate max-width setting is named, the top of the width range also sets
				// the preview width.
				if (string.IsNullOrEmpty(m_strSettingNameMaxWidth))
				{
					PreviewWidth = (int)a_rangeitem.Max;
				}
			}
			else if (a_rangeitem.Id == m_strSettingNameH)
			{
				CheckFrameStep((int)a_rangeitem.Step);
				HeightMax = (int)a_rangeitem.Max;
				HeightMin = (int)a_rangeitem.Min;
				// If no separate max-height setting is named, the top of the height range also
				// sets the preview height.
				if (string.IsNullOrEmpty(m_strSettingNameMaxHeight))
				{
					PreviewHeight = (int)a_rangeitem.Max;
				}
			}
			else if (a_rangeitem.Id == m_strSettingNameA)
			{
				// The angle range only sets the rotation step. It is not checked against the frame
				// step.
				AngleStep = (int)a_rangeitem.Step;
			}

			// The preview size may come from its own settings
			if (a_rangeitem.Id == m_strSettingNameMaxHeight)
			{
				PreviewHeight = (int)a_rangeitem.Max;
			}
			else if (a_rangeitem.Id == m_strSettingNameMaxWidth)
			{
				PreviewWidth = (int)a_rangeitem.Max;
			}
		}

		/// <summary>
		/// Sets a value coming from the driver
		/// </summary>
		/// <param name="a_valueitem">The value of a setting</param>
		public void SetValue(ValueItem a_valueitem)
		{
			// A null item, or an item with no id, is logged and ignored.
			if (a_valueitem == null || a_valueitem.Id == null)
			{
				OsLog.WriteMessage("Null argument: a_valueitem", 0);
				return;
			}
			if (a_valueitem.Id == "")
			{
				OsLog.WriteDebugMessage("a_valueitem.Id is blank", 0);
				return;
			}

			// This flag must be cleared at the end. While it is set, OnSelectionChanged sends
			// nothing to the driver. It is cleared even if Convert.ToInt32 throws.
			m_blUpdatingFromDriver = true;

			try
			{
			if (a_valueitem.Id == m_strSettingNameX)
			{
				// Frame values are applied only when a frame is selected. Otherwise they are
				// dropped.
				if (CurrentSelectionFrame != null) { CurrentSelectionFrame.X = Convert.ToInt32(a_valueitem.Value); }
			}
			else if (a_valueitem.Id == m_strSettingNameY)
			{
				if (CurrentSelectionFrame != null) { CurrentSelectionFrame.Y = Convert.ToInt32(a_valueitem.Value); }
			}
			else if (a_valueitem.Id == m_strSettingNameW)
			{
				if (CurrentSelectionFrame != null) { CurrentSelectionFrame.Width = Convert.ToInt32(a_valueitem.Value); }
			}
			else if (a_valueitem.Id == m_strSettingNameH)
			{
				if (CurrentSelectionFrame != null) { CurrentSelectionFrame.Height = Convert.ToInt32(a_valueitem.Value); }
			}
			else if (a_valueitem.Id == m_strSettingNameA)
			{
				if (CurrentSelectionFrame != null) { CurrentSelectionFrame.Angle = Convert.ToInt32(a_valueitem.Value); }
			}
			else if (a_valueitem.Id == KdsSettingNameResolution)
			{
				Resolution = new OsXmlTask.Argument("", a_valueitem.Value, false, (List<OsXmlTask.Argument>)null).FromResolution(0);
			}
			else if (a_valueitem.Id == KdsSettingNameUnits)
			{
				Unit = Units.UnitFromName(a_valueitem.Value);
			}
			else if (a_valueitem.Id == KdsSettingNameFrameId)
			{
				// A null frame id clears the selection. An id that matches no frame leaves the
				// current selection unchanged.
				if (a_valueitem.Value == null)
				{
					base.SelectFrame(null);
				}
				else
				{
					foreach (SelectionFrame selectionframe in SelectionFrames)
					{
						if (selectionframe.Id == a_valueitem.Value)
						{
							// Calling base.SelectFrame here avoids the override, which would only
							// send the id back to the driver.
							base.SelectFrame(selectionframe);
							break;
						}
					}
				}
			}

			}
			finally
			{
				m_blUpdatingFromDriver = false;
			}
		}

		/// <summary>
		/// Sets the access of a setting coming from the driver
		/// </summary>
		/// <param name="a_accessitem">The access of a setting</param>
		public void SetAccess(AccessItem a_accessitem)
		{
			if (a_accessitem == null || string.IsNullOrEmpty(a_accessitem.Id))
			{
				return;
			}

			// Rotation is only allowed if the angle is defined
			if (a_accessitem.Id == m_strSettingNameA)
			{
				// Rotation is allowed only when the driver gives the angle an access value other
				// than empty or "undefined".
				RotateAllowed = !string.IsNullOrEmpty(a_accessitem.Access) && a_accessitem.Access != "undefined";
			}
		}

		#endregion

		#region Events: public

		/// <summary>This event will be raised when the value for a setting has changed.</summary>
		[DescriptionAttribute("This event will be raised when the value for a setting has changed."), CategoryAttribute("Driver")]
		public event SettingChangedEventHandler SettingChanged;

		#endregion

		#region Properties: public

		/// <summary>Get the current zoom level of the preview</summary>
		[BrowsableAttribute(false)]
		public double ZoomLevel
		{
			get
			{
				return m_dCurrentZoom;
			}
			set
			{
				// Values outside 1 to 32, or equal to the current zoom, are ignored without error.
				// Callers clamp before setting.
				if (m_dCurrentZoom != value &&
					value >= 1 &&
					value <= 32)
				{
					m_dCurrentZoom = value;
					RescaleControls(true);

					UpdateAssociatedControls();
				}
			}
		}

		/// <summary>Gets the SettingNames (i.e. lexicon names) that this driver is interested in</summary>
		[BrowsableAttribute(false)]
		public ArrayList SettingNames
		{
			get
			{
				if (!m_blSettingsNamesInitialized)
				{
					// The flag is set before the work so that this getter does the registration
					// only once. Later setter calls keep the list current on their own.
					m_blSettingsNamesInitialized = true;

					// Assigning each spinbox property to itself re-runs its setter. Because the
					// value is unchanged, the setter skips removal and only calls SettingNameAdd.
					// This picks up whatever SettingName the spinbox holds now, even if it was set
					// after the spinbox was assigned here.
					KdsFrameOffsetX = KdsFrameOffsetX;
					KdsFrameOffsetY = KdsFrameOffsetY;
					KdsFrameWidth = KdsFrameWidth;
					KdsFrameHeight = KdsFrameHeight;
					KdsFrameAngle = KdsFrameAngle;
					SettingNameAdd(KdsSettingNameResolution);
					SettingNameAdd(KdsSettingNameMaxHeight);
					SettingNameAdd(KdsSettingNameMaxWidth);
					SettingNameAdd(KdsSettingNameUnits);
					SettingNameAdd(KdsSettingNameFrameId);

					// A width spinbox with no SettingName gets no range from the driver, so its
					// own Increment, Maximum and Minimum stand in for the frame limits.
					if (KdsFrameWidth != null && string.IsNullOrEmpty(KdsFrameWidth.SettingName))
					{
						CheckFrameStep((int)KdsFrameWidth.Increment);
						WidthMax = (int)KdsFrameWidth.Maximum;
						WidthMin = (int)KdsFrameWidth.Minimum;
					}
					// Same fallback as for width: without a SettingName, the spinbox's own limits
					// become the frame's height limits.
					if (KdsFrameHeight != null && string.IsNullOrEmpty(KdsFrameHeight.SettingName))
					{
						CheckFrameStep((int)KdsFrameHeight.Increment);
						HeightMax = (int)KdsFrameHeight.Maximum;
						HeightMin = (int)KdsFrameHeight.Minimum;
					}
				}
				return m_arraylistSettings;
			}
		}

		/// <summary>Whether or not to allow user to use the mouse, or toolbar buttons, to change the frame</summary>
		[DescriptionAttribute("Whether or not to allow user to use the mouse, or toolbar buttons, to change the frame"), CategoryAttribute("Driver")]
		public bool KdsAllowUserInput
		{
			get
			{
				return m_blAllowUserInput;
			}
			set
			{
				if (m_blAllowUserInput != value)
				{
					m_blAllowUserInput = value;
					m_picturebox.Invalidate();

					UpdateAssociatedControls();
				}
			}
		}

		/// <summary>The numeric up/down spinbox for the X offset</summary>
		[DescriptionAttribute("The numeric up/down spinbox for the X offset"), CategoryAttribute("Driver")]
		public DriverNumericUpDown KdsFrameOffsetX
		{
			get
			{
				return m_drivernumericupdownX;
			}
			set
			{
				// When a spinbox is replaced, its old SettingName is dropped from the list. The
				// new SettingName is then added, and is read again even when the same spinbox is
				// set again.
				if (m_drivernumericupdownX != value)
				{
					m_strSettingNameX = SettingNameRemove(m_drivernumericupdownX);
					m_drivernumericupdownX = value;
				}
				m_strSettingNameX = SettingNameAdd(m_drivernumericupdownX);
			}
		}

		/// <summary>The numeric up/down spinbox for the Y offset</summary>
		[DescriptionAttribute("The numeric up/down spinbox for the Y offset"), CategoryAttribute("Driver")]
		public DriverNumericUpDown KdsFrameOffsetY
		{
			get
			{
				return m_drivernumericupdownY;
			}
			set
			{
				if (m_drivernumericupdownY != value)
				{
					m_strSettingNameY = SettingNameRemove(m_drivernumericupdownY);
					m_drivernumericupdownY = value;
				}
				m_strSettingNameY = SettingNameAdd(m_drivernumericupdownY);
			}
		}

		/// <summary>The numeric up/down spinbox for the Width</summary>
		[DescriptionAttribute("The numeric up/down spinbox for the Width"), CategoryAttribute("Driver")]
		public DriverNumericUpDown KdsFrameWidth
		{
			get
			{
				return m_drivernumericupdownW;
			}
			set
			{
				if (m_drivernumericupdownW != value)
				{
					m_strSettingNameW = SettingNameRemove(m_drivernumericupdownW);
					m_drivernumericupdownW = value;
				}
				m_strSettingNameW = SettingNameAdd(m_drivernumericupdownW);
			}
		}

		/// <summary>The numeric up/down spinbox for the Height</summary>
		[DescriptionAttribute("The numeric up/down spinbox for the Height"), CategoryAttribute("Driver")]
		public DriverNumericUpDown KdsFrameHeight
		{
			get
			{
				return m_drivernumericupdownH;
			}
			set
			{
				if (m_drivernumericupdownH != value)
				{
					m_strSettingNameH = SettingNameRemove(m_drivernumericupdownH);
					m_drivernumericupdownH = value;
				}
				m_strSettingNameH = SettingNameAdd(m_drivernumericupdownH);
			}
		}

		/// <summary>The numeric up/down spinbox for the Angle, if supported</summary>
		[DescriptionAttribute("The numeric up/down spinbox for the Angle, if supported"), CategoryAttribute("Driver")]
		public DriverNumericUpDown KdsFrameAngle
		{
			get
			{
				return m_drivernumericupdownA;
			}
			set
			{
				if (m_drivernumericupdownA != value)
				{
					m_strSettingNameA = SettingNameRemove(m_drivernumericupdownA);
					m_drivernumericupdownA = value;
				}
				m_strSettingNameA = SettingNameAdd(m_drivernumericupdownA);
			}
		}

		/// <summary>The SettingName (i.e. lexicon name) that indicates which frame to select (e.g. windowtag)</summary>
		[DescriptionAttribute("The SettingName (i.e. lexicon name) that indicates which frame to select (e.g. windowtag)"), CategoryAttribute("Driver")]
		public string KdsSettingNameFrameId
		{
			get
			{
				return m_strSettingNameFrameId;
			}
			set
			{
				if (m_strSettingNameFrameId != value)
				{
					// Renaming a setting removes the old name from the list before adding the new
					// one. Setting an empty name removes the old name and adds nothing.
					SettingNameRemove(m_strSettingNameFrameId);
					m_strSettingNameFrameId = value;
					SettingNameAdd(m_strSettingNameFrameId);
				}
			}
		}

		/// <summary>The SettingName (i.e. lexicon name) that gets the max height for the preview (e.g. imageheight). If this is not set, then KdsFrameHeight's setting name is used.</summary>
		[DescriptionAttribute("The SettingName (i.e. lexicon name) that gets the max height for the preview (e.g. imageheight). If this is not set, then KdsFrameHeight's setting name is used."), CategoryAttribute("Driver")]
		public string KdsSettingNameMaxHeight
		{
			get
			{
				return m_strSettingNameMaxHeight;
			}
			set
			{
				if (m_strSettingNameMaxHeight != value)
				{
					SettingNameRemove(m_strSettingNameMaxHeight);
					m_strSettingNameMaxHeight = value;
					SettingNameAdd(m_strSettingNameMaxHeight);
				}
			}
		}

		/// <summary>The SettingName (i.e. lexicon name) that gets the max width for the preview (e.g. imagewidth). If this is not set, then KdsFrameWidth's setting name is used.</summary>
		[DescriptionAttribute("The SettingName (i.e. lexicon name) that gets the max width for the preview (e.g. imagewidth). If this is not set, then KdsFrameWidth's setting name is used."), CategoryAttribute("Driver")]
		public string KdsSettingNameMaxWidth
		{
			get
			{
				return m_strSettingNameMaxWidth;
			}
			set
			{
				if (m_strSettingNameMaxWidth != value)
				{
					SettingNameRemove(m_strSettingNameMaxWidth);
					m_strSettingNameMaxWidth = value;
					SettingNameAdd(m_strSettingNameMaxWidth);
				}
			}
		}

		/// <summary>The SettingName (i.e. lexicon name) that gets the resolution for the ruler (e.g. imageresolutionx)</summary>
		[DescriptionAttribute("The SettingName (i.e. lexicon name) that gets the resolution for the ruler (e.g. imageresolutionx)"), CategoryAttribute("Driver")]
		public string KdsSettingNameResolution
		{
			get
			{
				return m_strSettingNameResolution;
			}
			set
			{
				if (m_strSettingNameResolution != value)
				{
					SettingNameRemove(m_strSettingNameResolution);
					m_strSettingNameResolution = value;
					SettingNameAdd(m_strSettingNameResolution);
				}
			}
		}

		/// <summary>The SettingName (i.e. lexicon name) that gets the units for the ruler (e.g. units)</summary>
		[DescriptionAttribute("The SettingName (i.e. lexicon name) that gets the units for the ruler (e.g. units)"), CategoryAttribute("Driver")]
		public string KdsSettingNameUnits
		{
			get
			{
				return m_strSettingNameUnits;
			}
			set
			{
				if (m_strSettingNameUnits != value)
				{
					SettingNameRemove(m_strSettingNameUnits);
					m_strSettingNameUnits = value;
					SettingNameAdd(m_strSettingNameUnits);
				}
			}
		}

		/// <summary>Optional toolstrip button that, that when clicked, causes the selected frame to be centered</summary>
		[DescriptionAttribute("Optional toolstrip button that, that when clicked, causes the selected frame to be centered"), CategoryAttribute("Driver")]
		public DriverToolStripButton KdsToolCenter
		{
			get
			{
				return m_drivertoolstripbuttonCenter;
			}
			set
			{
				if (m_drivertoolstripbuttonCenter != value)
				{
					// The handler is detached from the old button before the new one is attached,
					// so a button swapped out no longer acts on this control.
					if (m_drivertoolstripbuttonCenter != null) { m_drivertoolstripbuttonCenter.Click -= new EventHandler(m_drivertoolstripbuttonCenter_Click); }
					m_drivertoolstripbuttonCenter = value;
					if (m_drivertoolstripbuttonCenter != null) { m_drivertoolstripbuttonCenter.Click += new EventHandler(m_drivertoolstripbuttonCenter_Click); }
				}
			}
		}

		/// <summary>Optional toolstrip button that, that when clicked, causes the selected frame to be rotated 90 degrees</summary>
		[DescriptionAttribute("Optional toolstrip button that, that when clicked, causes the selected frame to be rotated 90 degrees"), CategoryAttribute("Driver")]
		public DriverToolStripButton KdsToolRotate
		{
			get
			{
				return m_drivertoolstripbuttonRotate;
			}
			set
			{
				if (m_drivertoolstripbuttonRotate != value)
				{
					if (m_drivertoolstripbuttonRotate != null) { m_drivertoolstripbuttonRotate.Click -= new EventHandler(m_drivertoolstripbuttonRotate_Click); }
					m_drivertoolstripbuttonRotate = value;
					if (m_drivertoolstripbuttonRotate != null) { m_drivertoolstripbuttonRotate.Click += new EventHandler(m_drivertoolstripbuttonRotate_Click); }
				}
			}
		}

		/// <summary>Optional toolstrip button that, that when clicked, will zoom in on the preview image</summary>
		[DescriptionAttribute("Optional toolstrip button that, that when clicked, will zoom in on the preview image"), CategoryAttribute("Driver")]
		public DriverToolStripButton KdsToolZoomIn
		{
			get
			{
				return m_drivertoolstripbuttonZoomIn;
			}
			set
			{
				if (m_drivertoolstripbuttonZoomIn != value)
				{
					if (m_drivertoolstripbuttonZoomIn != null) { m_drivertoolstripbuttonZoomIn.Click -= new EventHandler(m_drivertoolstripbuttonZoomIn_Click); }
					m_drivertoolstripbuttonZoomIn = value;
					if (m_drivertoolstripbuttonZoomIn != null) { m_drivertoolstripbuttonZoomIn.Click += new EventHandler(m_drivertoolstripbuttonZoomIn_Click); }
				}
			}
		}

		/// <summary>Optional toolstrip button that, that when clicked, will zoom in on the preview image</summary>
		[DescriptionAttribute("Optional toolstrip button that, that when clicked, will zoom in on the preview image"), CategoryAttribute("Driver")]
		public DriverToolStripButton KdsToolZoomOut
		{
			get
			{
				return m_drivertoolstripbuttonZoomOut;
			}
			set
			{
				if (m_drivertoolstripbuttonZoomOut != value)
				{
					if (m_drivertoolstripbuttonZoomOut != null) { m_drivertoolstripbuttonZoomOut.Click -= new EventHandler(m_drivertoolstripbuttonZoomOut_Click); }
					m_drivertoolstripbuttonZoomOut = value;
					if (m_drivertoolstripbuttonZoomOut != null) { m_drivertoolstripbuttonZoomOut.Click += new EventHandler(m_drivertoolstripbuttonZoomOut_Click); }
				}
			}
		}

		#endregion

		#region Methods: protected

		/// <summary>Called when a specific frame has been selected</summary>
		/// <param name="a_selectionFrame">The frame selected (null, if none)</param>
		protected override void SelectFrame(SelectionFrame a_selectionFrame)
		{
			// Picking a frame does not select it here. It only asks the driver to change the frame
			// id. The real selection happens when the driver sends the id back through SetValue,
			// which calls base.SelectFrame. While the transparent panel is enabled, the pick is
			// dropped.
			if (a_selectionFrame != null)
			{
				// If we did not find a selection panel, then see if we need to send a setting changed notification
				if (!string.IsNullOrEmpty(KdsSettingNameFrameId) &&
					!DriverFormBase.TransparentPanel.IsPanelEnabled(this.TopLevelControl as Form))
				{
					NotifySettingChanged(KdsSettingNameFrameId, a_selectionFrame.Id);
				}
			}
			else
			{
				// Was clearing selection/frames - let base handle it
				base.SelectFrame(a_selectionFrame);
			}
		}

		/// <summary>
		/// Called when the current frame's step size needs to be verified and not change
		/// </summary>
		/// <param name="a_iStep">The step to update, if necessary and it doesn't change</param>
		private void CheckFrameStep(int a_iStep)
		{
			// If this is the first time, then simply update the frame step
			if (m_iFrameStep == -1)
			{
				// A step of -1 means no step has been stored yet, so the first X, Y, width or
				// height range sets the step for all of them.
				m_iFrameStep = a_iStep;
				FrameStep = m_iFrameStep;
			}
			// This is not the first time, so make sure the step never changes
			else if (m_iFrameStep != a_iStep)
			{
				string strError = "Step does not match previous one: " + a_iStep.ToString() + " != " + m_iFrameStep.ToString();
				OsLog.WriteMessage(strError, 0);
				throw new NotSupportedException(strError);
			}
		}

		/// <summary>
		/// Enables skipping the setting changed notification on the numeric controls
		/// </summary>
		/// <param name="a_blEnable">Whether or not to enable skipping</param>
		private void EnableSkipSettingChanged(bool a_blEnable)
		{
			if (m_drivernumericupdownX != null) { m_drivernumericupdownX.SkipSettingChanged = a_blEnable; }
			if (m_drivernumericupdownY != null) { m_drivernumericupdownY.SkipSettingChanged = a_blEnable; }
			if (m_drivernumericupdownW != null) { m_drivernumericupdownW.SkipSettingChanged = a_blEnable; }
			if (m_drivernumericupdownH != null) { m_drivernumericupdownH.SkipSettingChanged = a_blEnable; }
			if (m_drivernumericupdownA != null) { m_drivernumericupdownA.SkipSettingChanged = a_blEnable; }
		}

		/// <summary>
		/// Notifies all who listening that the setting has changed
		/// </summary>
		/// <param name="a_strSetting">The setting that has changed</param>
		/// <param name="a_strValue">The new value of the setting</param>
		private void NotifySettingChanged(string a_strSetting, string a_strValue)
		{
			// Both name and value are required. A null value here means a frame without an id.
			if (a_strSetting == null)
			{
				OsLog.WriteMessage("Null argument: a_strSetting", 0);
				throw new ArgumentNullException();
			}
			if (a_strValue == null)
			{
				OsLog.WriteMessage("Null argument: a_strValue", 0);
				throw new ArgumentNullException();
			}

			if (SettingChanged != null) { SettingChanged(this, new SettingChangedEventArgs(a_strSetting, a_strValue, SettingChangedEventArgs.ChangeType.Settings)); }
		}

		/// <summary>
		/// Called when a frame's size has changed
		/// </summary>
		/// <param name="a_objectSender">The object that sent the event (should be a SelectionFrame object)</param>
		/// <param name="a_selectionchangedeventargs">The event arguments</param>
		private void OnSelectionChanged(object a_objectSender, SelectionChangedEventArgs a_selectionchangedeventargs)
		{
			if (a_selectionchangedeventargs == null)
			{
				OsLog.WriteMessage("Null argument: a_selectionchangedeventargs", 0);
				throw new ArgumentNullException();
			}

			bool blChangedX = false;
			bool blChangedY = false;
			bool blChangedW = false;
			bool blChangedH = false;
			bool blChangedA = false;
			bool rotateX = false;
			bool rotateY = false;

			// A sender that is not a SelectionFrame makes this cast throw. A null sender only
			// clears the flip state.
			SelectionFrame objectSender = ((SelectionFrame)a_objectSender);
			if (objectSender == null)
			{
				m_blFlipable = false;
				return;
			}

			// The flip state is recorded before the driver check, so the Rotate button follows the
			// frame on both paths.
			m_blFlipable = objectSender.IsFlipable;

			// SetValue raises this flag while it applies a driver value. Frame changes caused by
			// that value only refresh the buttons and are not echoed back to the driver.
			if (m_blUpdatingFromDriver)
			{
				UpdateAssociatedControls();
				return;
			}

			#region Figure out whether or not x, y, w, h and angle have changed

			List<ValueItem> a_arraylistValueItems = new List<ValueItem>();

			Rectangle rectangle;
			int iLastAngle;
			// User drags and driver-caused changes keep separate last-sent values. Each path
			// compares only against what it last sent itself, so one path's update never hides a
			// change from the other.
			if (objectSender.IsUserChanging)
			{
				rectangle = m_rectLastSentUser;
				iLastAngle = m_iLastAngleUser;
			}
			else
			{
				rectangle = m_rectLastSentDrv;
				iLastAngle = m_iLastAngleDrv;
			}

			// Rectangle.Empty means nothing has been sent yet on this path, so every field goes
			// out. A frame whose last sent rectangle really was 0,0,0,0 is treated the same way.
			if (rectangle == Rectangle.Empty)
			{
				// First frame seen - make sure that a settings values goes out for everything
				blChangedX = true;
				blChangedY = true;
				blChangedW = true;
				blChangedH = true;
				// The angle is reported only when rotation is allowed, even on the first send.
				blChangedA = RotateAllowed;
			}
			else
			{
				if (objectSender.X != rectangle.X) { blChangedX = true; }
				if (objectSender.Y != rectangle.Y) { blChangedY = true; }
				if (objectSender.Width != rectangle.Width) { blChangedW = true; }
				if (objectSender.Height != rectangle.Height) { blChangedH = true; }
				if (objectSender.Angle != iLastAngle) { blChangedA = RotateAllowed; }

				// If there is a size change that moves X then add a rotate if dimensions are going the same way
				if (blChangedX && blChangedW && objectSender.X > rectangle.X)
				{
					blChangedX = false;
					rotateX = true;
				}
				// The same rule applies vertically: when the height changed and Y grew, Y is sent
				// after the height.
				if (blChangedY && blChangedH && objectSender.Y > rectangle.Y)
				{
					blChangedY = false;
					rotateY = true;
				}
			}

			// Only accept valid controls
			blChangedX = blChangedX && m_drivernumericupdownX != null && !string.IsNullOrEmpty(m_strSettingNameX);
			blChangedY = blChangedY && m_drivernumericupdownY != null && !string.IsNullOrEmpty(m_strSettingNameY);
			blChangedW = blChangedW && m_drivernumericupdownW != null && !string.IsNullOrEmpty(m_strSettingNameW);
			blChangedH = blChangedH && m_drivernumericupdownH != null && !string.IsNullOrEmpty(m_strSettingNameH);
			blChangedA = blChangedA && m_drivernumericupdownA != null && !string.IsNullOrEmpty(m_strSettingNameA);
			rotateX = rotateX && m_drivernumericupdownX != null && !string.IsNullOrEmpty(m_strSettingNameX);
			rotateY = rotateY && m_drivernumericupdownY != null && !string.IsNullOrEmpty(m_strSettingNameY);

			#endregion

			// If this was user changing and if there are things that changed
			if (objectSender.IsUserChanging)
			{
				m_rectLastSentUser = objectSender.Rectangle;
				m_iLastAngleUser = objectSender.Angle;

				// While the spinboxes are filled from the frame, their own SettingChanged is
				// suppressed. Otherwise each spinbox would report the value a second time. The
				// flag must be turned back off afterwards, or later typing in the spinboxes would
				// no longer reach the driver.
				EnableSkipSettingChanged(true);

				// Update numeric up down controls
				if (blChangedX | rotateX) { m_drivernumericupdownX.SetValue(new ValueItem(m_strSettingNameX, a_selectionchangedeventargs.Rectangle.X.ToString())); }
				if (blChangedY | rotateY) { m_drivernumericupdownY.SetValue(new ValueItem(m_strSettingNameY, a_selectionchangedeventargs.Rectangle.Y.ToString())); }
				if (blChangedW) { m_drivernumericupdownW.SetValue(new ValueItem(m_strSettingNameW, a_selectionchangedeventargs.Rectangle.Width.ToString())); }
				if (blChangedH) { m_drivernumericupdownH.SetValue(new ValueItem(m_strSettingNameH, a_selectionchangedeventargs.Rectangle.Height.ToString())); }
				if (blChangedA) { m_drivernumericupdownA.SetValue(new ValueItem(m_strSettingNameA, a_selectionchangedeventargs.Angle.ToString())); }

				EnableSkipSettingChanged(false);
			}
			else
			{
				// Values changed from outside the user's drag are gathered into one list and
				// raised as a single SettingChanged. The event fires even if the list is empty.
				m_rectLastSentDrv = objectSender.Rectangle;
				m_iLastAngleDrv = objectSender.Angle;
				UpdateAssociatedControls();

				// Update numeric up down controls
				if (blChangedX) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameX, a_selectionchangedeventargs.Rectangle.X.ToString())); }
				if (blChangedW) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameW, a_selectionchangedeventargs.Rectangle.Width.ToString())); }
				if (rotateX) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameX, a_selectionchangedeventargs.Rectangle.X.ToString())); }
				if (blChangedY) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameY, a_selectionchangedeventargs.Rectangle.Y.ToString())); }
				if (blChangedH) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameH, a_selectionchangedeventargs.Rectangle.Height.ToString())); }
				if (rotateY) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameY, a_selectionchangedeventargs.Rectangle.Y.ToString())); }
				if (blChangedA) { a_arraylistValueItems.Add(new ValueItem(m_strSettingNameA, a_selectionchangedeventargs.Angle.ToString())); }

				// Items are added in a fixed order: X, width, rotated X, Y, height, rotated Y,
				// then angle.
				if (SettingChanged != null) { SettingChanged(this, new SettingChangedEventArgs(a_arraylistValueItems)); }
			}
		}

		/// <summary>
		/// Adds the SettingName for the specified control into the SettingNames collection
		/// </summary>
		/// <param name="a_idrivercontrol">The driver control for which to add its SettingName</param>
		/// <returns>The SettingName of the added control</returns>
		private string SettingNameAdd(IDriverControl a_idrivercontrol)
		{
			if (a_idrivercontrol == null) { return null; }
			return SettingNameAdd(a_idrivercontrol.SettingName);
		}

		/// <summary>
		/// Adds the SettingName to this control's SettingNames collection
		/// </summary>
		/// <param name="a_str">The SettingName to add</param>
		/// <returns>The SettingName added</returns>
		private string SettingNameAdd(string a_str)
		{
			// Empty names are never stored, and each name is kept only once.
			if (string.IsNullOrEmpty(a_str)) { return null; }
			if (m_arraylistSettings == null) { m_arraylistSettings = new ArrayList(); }
			if (!m_arraylistSettings.Contains(a_str)) { m_arraylistSettings.Add(a_str); }
			return a_str;
		}

		/// <summary>
		/// Removes the SettingName for the specified control from this control's SettingNames collection
		/// </summary>
		/// <param name="a_idrivercontrol">The driver control for which its SettingName should be removed</param>
		/// <returns>null, since control is no longer associated with SettingName</returns>
		private string SettingNameRemove(IDriverControl a_idrivercontrol)
		{
			if (a_idrivercontrol == null) { return null; }
			return SettingNameRemove(a_idrivercontrol.SettingName);
		}

		/// <summary>
		/// Removes the SettingName from this control's SettingNames collection
		/// </summary>
		/// <param name="a_str">The SettingName to remove</param>
		/// <returns>null, since control is no longer associated with SettingName</returns>
		private string SettingNameRemove(string a_str)
		{
			// Only the one name is removed. Because duplicates are never stored, no other entries
			// can remain.
			if (!string.IsNullOrEmpty(a_str) && m_arraylistSettings != null && m_arraylistSettings.Contains(a_str))
			{
				m_arraylistSettings.Remove(a_str);
			}
			return null;
		}

		#endregion

		#region Called when a user performs an action

		/// <summary>
		/// Called when the "center" toolstrip button is clicked
		/// </summary>
		/// <param name="a_objectSender">The object sending this event (the toolstrip button (DriverToolStripButton))</param>
		/// <param name="a_eventargs">The event arguments</param>
		private void m_drivertoolstripbuttonCenter_Click(object a_objectSender, EventArgs a_eventargs)
		{
			if (CurrentSelectionFrame != null)
			{
				CurrentSelectionFrame.Center();
			}
		}

		/// <summary>
		/// Called when the "rotate" toolstrip button is clicked
		/// </summary>
		/// <param name="a_objectSender">The object sending this event (the toolstrip button (DriverToolStripButton))</param>
		/// <param name="a_eventargs">The event arguments</param>
		private void m_drivertoolstripbuttonRotate_Click(object a_objectSender, EventArgs a_eventargs)
		{
			if (CurrentSelectionFrame != null)
			{
				CurrentSelectionFrame.Rotate();
			}
		}

		/// <summary>
		/// Called when the "zoom in" toolstrip button is clicked
		/// </summary>
		/// <param name="a_objectSender">The object sending this event (the toolstrip button (DriverToolStripButton))</param>
		/// <param name="a_eventargs">The event arguments</param>
		private void m_drivertoolstripbuttonZoomIn_Click(object a_objectSender, EventArgs a_eventargs)
		{
			// The zoom is clamped to 32. For example, 31.5 + 1 gives 32 and not 32.5, which the
			// setter would ignore.
			if (ZoomLevel + 1 > 32) { ZoomLevel = 32; }
			else { ZoomLevel += 1; }

			UpdateAssociatedControls();
		}

		/// <summary>
		/// Called when the "zoom out" toolstrip button is clicked
		/// </summary>
		/// <param name="a_objectSender">The object sending this event (the toolstrip button (DriverToolStripButton))</param>
		/// <param name="a_eventargs">The event arguments</param>
		private void m_drivertoolstripbuttonZoomOut_Click(object a_objectSender, EventArgs a_eventargs)
		{
			// The zoom is clamped to 1. For example, 1.5 - 1 gives 1 and not 0.5, which the setter
			// would ignore.
			if (ZoomLevel - 1 < 1) { ZoomLevel = 1; }
			else { ZoomLevel -= 1; }

			UpdateAssociatedControls();
		}

		#endregion
	}
}
