/*
 * Edits a MapCreatorProperty object in place: each control is loaded from the property's current
 * values and then wired so that every user change is written straight back to that same object.
 * The two-argument constructor builds the controls, fills each combo box from a MapCreatorDlgIni
 * list, and selects the current value by matching its text. Most change handlers are subscribed
 * only after the initial selection is set. The two Auto check boxes and the Close button are wired
 * in InitializeComponent, so their handlers already run during loading. There is no OK or Cancel
 * step, so closing the dialog keeps whatever was changed.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Branelor.MathTools;
using static Branelor.MathTools.Interpolate;
using Branelor.Tools;
using System.Reflection;
#endregion

namespace IxvoVex
{
	public class MapCreatorDlg : System.Windows.Forms.Form
	{
		#region Members

		/// <summary>
		/// The object every handler writes to. It stays null when the parameterless constructor is
		/// used, because only the two-argument constructor assigns it.
		/// </summary>
		private MapCreatorProperty property;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TabPage tabPageMap;
		private System.Windows.Forms.ComboBox comboBoxMapContourInterval;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.CheckBox checkBoxMapInvertColorMap;
		private System.Windows.Forms.CheckBox checkBoxMapMinimumAuto;
		private System.Windows.Forms.CheckBox checkBoxMapMaximumAuto;
		private System.Windows.Forms.ComboBox comboBoxMapArrows;
		private System.Windows.Forms.ComboBox comboBoxMapContour;
		private System.Windows.Forms.ComboBox comboBoxMapInterpolation;
		private System.Windows.Forms.ComboBox comboBoxMapColorMap;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private NumericUpDownSize numericUpDownSize;
		private NumericUpDownUnit numericUpDownMapMinimum;
		private NumericUpDownUnit numericUpDownMapMaximum;
		private System.Windows.Forms.TabPage tabPageData;
		private System.Windows.Forms.ComboBox comboBoxShowTimeStamp;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.GroupBox groupBoxInterpolation;
		private System.Windows.Forms.ComboBox comboBoxChannelInterpolation;
		private System.Windows.Forms.ComboBox comboBoxDataInterpolation;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		protected System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.CheckBox checkBoxShowElectrodes;
		private System.Windows.Forms.CheckBox checkBoxMapSizeAuto;
        private CheckBox checkBoxShowMinMaxMarker;

        private IContainer components;
		#endregion

		#region Construction

		/// <summary>
		/// Builds the controls only. No lists are filled and no property is attached.
		/// </summary>
		public MapCreatorDlg()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Initialize reads property, so the field must be assigned before Initialize runs.
		/// InitializeComponent must also run first, because Initialize fills the controls it
		/// creates. The caller's label is put in front of the designer title, separated by two
		/// spaces.
		/// </summary>
		public MapCreatorDlg(string label, MapCreatorProperty property)
		{
			this.property = property;
			InitializeComponent();
			Initialize();

			this.Text = label+"  "+this.Text;
		}

		#endregion

		#region overrides

		private void Initialize()
		{
			// Index 1 is the Map tab, because tabPageData is added to the tab control first.
			tabControl.SelectedIndex = 1;
			// Data Dlg
			foreach(enMissingData d in MapCreatorDlgIni.MissingDataInterpolation)
			{
				comboBoxDataInterpolation.Items.Add(d);
			}
			// FindStringExact returns -1 when no item's text equals the enum name, which leaves
			// nothing selected. The handler is attached afterwards, so this selection is not
			// written back.
			comboBoxDataInterpolation.SelectedIndex = comboBoxDataInterpolation.FindStringExact(property.MissingDataInterpolation.ToString());
			comboBoxDataInterpolation.SelectedIndexChanged +=new EventHandler(OnComboBoxDataInterpolation_SelectedIndexChanged);

			foreach(enMissingData d in MapCreatorDlgIni.MissingChannelInterpolation)
			{
				comboBoxChannelInterpolation.Items.Add(d);
			}
			comboBoxChannelInterpolation.SelectedIndex = comboBoxChannelInterpolation.FindStringExact(property.MissingChannelInterpolation.ToString());
			comboBoxChannelInterpolation.SelectedIndexChanged +=new EventHandler(OnComboBoxChannelInterpolation_SelectedIndexChanged);

			// Time Stamp
			foreach(enShowTimeStamp d in MapCreatorDlgIni.TimeStamps)
			{
				comboBoxShowTimeStamp.Items.Add(d);
			}
			comboBoxShowTimeStamp.SelectedIndex = comboBoxShowTimeStamp.FindStringExact(property.ShowTimeStamp.ToString());
			comboBoxShowTimeStamp.SelectedIndexChanged +=new EventHandler(OnComboBoxShowTimeStamp_SelectedIndexChanged);

			// Map Dlg

			// Numeric Maximum
			numericUpDownMapMaximum.Unit = property.MapParameter.Unit;
			
			// NumericUpDown rejects a Value outside its Minimum..Maximum range, so the range is
			// widened to fit the stored value first. For example, with the designer range of
			// -15000..15000, a stored 20000 raises Maximum to 20000.
			if(property.MaxInDlgUnits > numericUpDownMapMaximum.Maximum)
			{
				numericUpDownMapMaximum.Maximum = property.MaxInDlgUnits;
			}
			if(property.MaxInDlgUnits < numericUpDownMapMaximum.Minimum)
			{
				numericUpDownMapMaximum.Minimum = property.MaxInDlgUnits;
			}

			numericUpDownMapMaximum.Value = property.MaxInDlgUnits;
			numericUpDownMapMaximum.Enabled = !property.MaxAuto;
			// The Auto check box is set just below this, and its CheckedChanged handler is already
			// attached from InitializeComponent. Setting it to true therefore runs
			// OnCheckBoxMapMaximumAuto, which disables this box and writes MaxAuto back unchanged.
			numericUpDownMapMaximum.ValueChanged +=new EventHandler(OnNumericUpDownMapMaximum_ValueChanged);

			// CheckBox Maximum
			checkBoxMapMaximumAuto.Checked = property.MaxAuto;

			// Numeric Minimum
			numericUpDownMapMinimum.Unit = property.MapParameter.Unit;
			
			if(property.MinInDlgUnits > numericUpDownMapMinimum.Maximum)
			{
				numericUpDownMapMinimum.Maximum = property.MinInDlgUnits;
			}
			if(property.MinInDlgUnits < numericUpDownMapMinimum.Minimum)
			{
				numericUpDownMapMinimum.Minimum = property.MinInDlgUnits;
			}

			numericUpDownMapMinimum.Value = property.MinInDlgUnits;
			numericUpDownMapMinimum.Enabled = !property.MinAuto;
			numericUpDownMapMinimum.ValueChanged +=new EventHandler(OnNumericUpDownMapMinimum_ValueChanged);

			// CheckBox Minimum
			checkBoxMapMinimumAuto.Checked = property.MinAuto;

			numericUpDownMapMaximum.Increment = property.MapParameter.DialogIncrement;
			numericUpDownMapMinimum.Increment = property.MapParameter.DialogIncrement;
			// This is applied after the value and its ValueChanged handler are in place. If
			// DialogMinimum is above the current value, the control raises its value to
			// DialogMinimum, and OnNumericUpDownMapMinimum_ValueChanged stores that in
			// MinInDlgUnits.
			numericUpDownMapMinimum.Minimum = property.MapParameter.DialogMinimum;

			// Map ColorMap
			foreach(enMapColor d in MapCreatorDlgIni.MapColorMap)
			{
				comboBoxMapColorMap.Items.Add(d);
			}
			comboBoxMapColorMap.SelectedIndex = comboBoxMapColorMap.FindStringExact(property.ColorMap.ToString());
			comboBoxMapColorMap.SelectedIndexChanged +=new EventHandler(OnComboBoxMapColorMap_SelectedIndexChanged);

			// Map Interpolation
			foreach(en2DResample d in MapCreatorDlgIni.MapInterpolation)
			{
				comboBoxMapInterpolation.Items.Add(d);
			}
			comboBoxMapInterpolation.SelectedIndex = comboBoxMapInterpolation.FindStringExact(property.MapInterpolation.ToString());
			comboBoxMapInterpolation.SelectedIndexChanged +=new EventHandler(OnComboBoxMapInterpolation_SelectedIndexChanged);

			// Contour
			foreach(enMapContour d in MapCreatorDlgIni.MapContour)
			{
				comboBoxMapContour.Items.Add(d);
			}
			
			// Select before Add Intervals
			comboBoxMapContour.SelectedIndex = comboBoxMapContour.FindStringExact(property.Contour.ToString());			
			comboBoxMapContour.SelectedIndexChanged +=new EventHandler(OnComboBoxMapContour_SelectedIndexChanged);

			// ContourInterval
			foreach(string d in property.MapParameter.DialogContourIntervals)
			{
				comboBoxMapContourInterval.Items.Add(d);
			}
			// The stored interval is formatted through the same MapParameter that supplies
			// DialogContourIntervals, so the text can match one of the listed strings. The handler
			// below turns the chosen string back into a value with MapParameter.Parse.
			string interval = property.MapParameter.ToString(property.ContourInterval);
			comboBoxMapContourInterval.SelectedIndex = comboBoxMapContourInterval.FindStringExact(interval);
			comboBoxMapContourInterval.SelectedIndexChanged +=new EventHandler(OnComboBoxMapContourInterval_SelectedIndexChanged);
						
			// Arrows
			foreach(enMapArrow d in MapCreatorDlgIni.MapArrows)
			{
				comboBoxMapArrows.Items.Add(d);
			}
			comboBoxMapArrows.SelectedIndex = comboBoxMapArrows.FindStringExact(property.Arrow.ToString());
			comboBoxMapArrows.SelectedIndexChanged +=new EventHandler(OnComboBoxMapArrows_SelectedIndexChanged);

			// ColorMap Invert
			checkBoxMapInvertColorMap.Checked = property.ColorMapInvert;
			checkBoxMapInvertColorMap.CheckedChanged +=new EventHandler(OnCheckBoxMapInvertColorMap_CheckedChanged);
			
			// Size
			numericUpDownSize.ValueMinHeight	= property.ElectrodeGridRows;
			numericUpDownSize.ValueMinWidth		= property.ElectrodeGridColumns;
			numericUpDownSize.ValueScaleFactor	= property.ScaleFactor;
			// Width, height and scale are shown together, but the box can only be edited when the
			// size mode is UserDefined.
			numericUpDownSize.Enabled			= property.SizeMode == enSizeMode.UserDefined;
			numericUpDownSize.ValueChanged +=new EventHandler(OnNumericUpDownSize_ValueChanged);

			// CheckBox Size Auto
			checkBoxMapSizeAuto.Checked = property.SizeMode == enSizeMode.Auto;
			// The Auto box is created with Visible set to false in InitializeComponent.
			checkBoxMapSizeAuto.CheckedChanged += new EventHandler(OnCheckBoxMapSizeAuto_CheckedChanged);

			// CheckBox Show Electrodes
			checkBoxShowElectrodes.Checked = property.ShowElectrodes;
			checkBoxShowElectrodes.CheckedChanged +=new EventHandler(OnCheckBoxShowElectrodes_CheckedChanged);

            // CheckBox Show min max marker
            checkBoxShowMinMaxMarker.Visible = property.DisplayMinMaxMarkerOptionInSettingsDialog;
            // The box is shown only when the property asks for it, but its Checked state is loaded
            // either way.
            checkBoxShowMinMaxMarker.Checked = property.ShowMinMaxMarkers;
            checkBoxShowMinMaxMarker.CheckedChanged += new EventHandler(CheckBoxShowMinMaxMarker_CheckedChanged);
        }
        
		private void OnComboBoxShowTimeStamp_SelectedIndexChanged (object sender, EventArgs e)
		{
			// The items are the enum values themselves, not strings, so casting SelectedItem
			// recovers the value directly.
			property.ShowTimeStamp		= (enShowTimeStamp)((ComboBox)sender).SelectedItem;
		}

		#region Data Event Handlers
		private void OnComboBoxDataInterpolation_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.MissingDataInterpolation		= (enMissingData)((ComboBox)sender).SelectedItem;
		}
		private void OnComboBoxChannelInterpolation_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.MissingChannelInterpolation	= (enMissingData)((ComboBox)sender).SelectedItem;
		}
		#endregion

		#region Map Event Handlers
		private void OnComboBoxMapContourInterval_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.ContourInterval = property.MapParameter.Parse(((ComboBox)sender).SelectedItem.ToString());
		}
		
		private void OnNumericUpDownMapMaximum_ValueChanged(object sender, EventArgs e)
		{
			// The cast to long drops any fraction, so 12.7 is stored as 12.
			property.MaxInDlgUnits		= (long)numericUpDownMapMaximum.Value;
		}
		
		private void OnNumericUpDownMapMinimum_ValueChanged(object sender, EventArgs e)
		{
			property.MinInDlgUnits		= (long)numericUpDownMapMinimum.Value;
		}

		private void OnComboBoxMapColorMap_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.ColorMap		= (enMapColor)((ComboBox)sender).SelectedItem;
		}
		
		private void OnComboBoxMapInterpolation_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.MapInterpolation = (en2DResample)((ComboBox)sender).SelectedItem;
		}

		private void OnComboBoxMapContour_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.Contour		= (enMapContour)((ComboBox)sender).SelectedItem;
		}
		
		private void OnComboBoxMapArrows_SelectedIndexChanged(object sender, EventArgs e)
		{
			property.Arrow			= (enMapArrow)((ComboBox)sender).SelectedItem;
		}

		private void OnCheckBoxMapInvertColorMap_CheckedChanged(object sender, EventArgs e)
		{
			property.ColorMapInvert		= ((CheckBox)sender).Checked;
		}

		
		private void OnNumericUpDownSize_ValueChanged(object sender, EventArgs e)
		{
			// Only the scale factor is written back. The grid rows and columns were used just to
			// set up the control.
			property.ScaleFactor		= numericUpDownSize.ValueScaleFactor;
		}

		private void OnCheckBoxMapSizeAuto_CheckedChanged(object sender, EventArgs e)
		{
			// The two values of the check box map to the two size modes: checked gives Auto and
			// unchecked gives UserDefined.
			if(((CheckBox)sender).Checked)
			{
				property.SizeMode	= enSizeMode.Auto;
			}
			else
			{
				property.SizeMode	= enSizeMode.UserDefined;
			}
		}

		private void OnCheckBoxShowElectrodes_CheckedChanged(object sender, EventArgs e)
		{
			property.ShowElectrodes		= ((CheckBox)sender).Checked;
		}

        private void CheckBoxShowMinMaxMarker_CheckedChanged(object sender, EventArgs e)
        {
            property.ShowMinMaxMarkers = ((CheckBox)sender).Checked;
        }

        /// <summary>
        /// Every setting has already been written to property, so closing needs no further step.
        /// </summary>
        private void OnButtonClose_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// The spin box keeps its last value while disabled. Only the flag and the Enabled state
		/// change.
		/// </summary>
		private void OnCheckBoxMapMaximumAuto(object sender, EventArgs e)
		{
			bool isAuto					= ((CheckBox)sender).Checked;
			numericUpDownMapMaximum.Enabled			= !isAuto;
			property.MaxAuto	= isAuto;
		}

		/// <summary>
		/// Unlike the maximum handler, this one resets the spin box to the stored MinInDlgUnits
		/// before disabling it when Auto is turned on.
		/// </summary>
		private void OnCheckBoxMapMinimumAuto(object sender, EventArgs e)
		{
			bool isAuto					= ((CheckBox)sender).Checked;
			if(isAuto)
			{
				numericUpDownMapMinimum.Value	= property.MinInDlgUnits;
			}
			numericUpDownMapMinimum.Enabled			= !isAuto;
			property.MinAuto	= isAuto;
		}
		#endregion

		#endregion

		#region Dispose

        /// <summary>
        /// The components container is released only on an explicit dispose. The base Form releases
        /// the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code

        /// <summary>
        /// Both min and max spin boxes start at a -15000..15000 range with step 10, and Initialize
        /// may later widen or change these. The size box is read-only with a maximum of 200.
        /// ControlBox is false, so the title bar has no close button, and the form stays on top of
        /// other windows. Only the Close button and the two Auto check boxes get handlers here.
        /// </summary>
        private void InitializeComponent()
		{
			button1 = new System.Windows.Forms.Button();
			tabPageMap = new System.Windows.Forms.TabPage();
            this.checkBoxShowMinMaxMarker = new System.Windows.Forms.CheckBox();
			checkBoxMapSizeAuto = new System.Windows.Forms.CheckBox();
			checkBoxShowElectrodes = new System.Windows.Forms.CheckBox();
			comboBoxMapContourInterval = new System.Windows.Forms.ComboBox();
			label12 = new System.Windows.Forms.Label();
			checkBoxMapInvertColorMap = new System.Windows.Forms.CheckBox();
			checkBoxMapMinimumAuto = new System.Windows.Forms.CheckBox();
			checkBoxMapMaximumAuto = new System.Windows.Forms.CheckBox();
			comboBoxMapArrows = new System.Windows.Forms.ComboBox();
			comboBoxMapContour = new System.Windows.Forms.ComboBox();
			comboBoxMapInterpolation = new System.Windows.Forms.ComboBox();
			comboBoxMapColorMap = new System.Windows.Forms.ComboBox();
			label8 = new System.Windows.Forms.Label();
			label7 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			numericUpDownSize = new IxvoVex.NumericUpDownSize();
			numericUpDownMapMinimum = new IxvoVex.NumericUpDownUnit();
			numericUpDownMapMaximum = new IxvoVex.NumericUpDownUnit();
			tabPageData = new System.Windows.Forms.TabPage();
			comboBoxShowTimeStamp = new System.Windows.Forms.ComboBox();
			label9 = new System.Windows.Forms.Label();
			groupBoxInterpolation = new System.Windows.Forms.GroupBox();
			comboBoxChannelInterpolation = new System.Windows.Forms.ComboBox();
			comboBoxDataInterpolation = new System.Windows.Forms.ComboBox();
			label6 = new System.Windows.Forms.Label();
			label5 = new System.Windows.Forms.Label();
			tabControl = new System.Windows.Forms.TabControl();
			tabPageMap.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(numericUpDownSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numericUpDownMapMinimum)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numericUpDownMapMaximum)).BeginInit();
			tabPageData.SuspendLayout();
			groupBoxInterpolation.SuspendLayout();
			tabControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// button1
			// 
			button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			button1.Location = new System.Drawing.Point(129, 330);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(75, 23);
			button1.TabIndex = 0;
			button1.Text = "Close";
			button1.UseVisualStyleBackColor = true;
			button1.Click +=new EventHandler(OnButtonClose_Click);
			// 
			// tabPageMap
			// 
			tabPageMap.BackColor = System.Drawing.Color.Transparent;
            tabPageMap.Controls.Add(this.checkBoxShowMinMaxMarker);
			tabPageMap.Controls.Add(checkBoxMapSizeAuto);
			tabPageMap.Controls.Add(checkBoxShowElectrodes);
			tabPageMap.Controls.Add(comboBoxMapContourInterval);
			tabPageMap.Controls.Add(label12);
			tabPageMap.Controls.Add(checkBoxMapInvertColorMap);
			tabPageMap.Controls.Add(checkBoxMapMinimumAuto);
			tabPageMap.Controls.Add(checkBoxMapMaximumAuto);
			tabPageMap.Controls.Add(comboBoxMapArrows);
			tabPageMap.Controls.Add(comboBoxMapContour);
			tabPageMap.Controls.Add(comboBoxMapInterpolation);
			tabPageMap.Controls.Add(comboBoxMapColorMap);
			tabPageMap.Controls.Add(label8);
			tabPageMap.Controls.Add(label7);
			tabPageMap.Controls.Add(label4);
			tabPageMap.Controls.Add(label3);
			tabPageMap.Controls.Add(label2);
			tabPageMap.Controls.Add(label1);
			tabPageMap.Controls.Add(numericUpDownSize);
			tabPageMap.Controls.Add(numericUpDownMapMinimum);
			tabPageMap.Controls.Add(numericUpDownMapMaximum);
			tabPageMap.Location = new System.Drawing.Point(4, 22);
			tabPageMap.Name = "tabPageMap";
			tabPageMap.Padding = new System.Windows.Forms.Padding(3);
			tabPageMap.Size = new System.Drawing.Size(306, 281);
			tabPageMap.TabIndex = 1;
			tabPageMap.Text = "Map";
			tabPageMap.UseVisualStyleBackColor = true;
			// 
			// checkBoxShowMinMaxMarker
			// 
			this.checkBoxShowMinMaxMarker.AutoSize = true;
			this.checkBoxShowMinMaxMarker.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxShowMinMaxMarker.Location = new System.Drawing.Point(148, 252);
			this.checkBoxShowMinMaxMarker.Name = "checkBoxShowMinMaxMarker";
			this.checkBoxShowMinMaxMarker.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkBoxShowMinMaxMarker.Size = new System.Drawing.Size(145, 17);
			this.checkBoxShowMinMaxMarker.TabIndex = 25;
			this.checkBoxShowMinMaxMarker.Text = "Mark Min/Max Electrodes";
			this.checkBoxShowMinMaxMarker.UseVisualStyleBackColor = true;
			// 
			// checkBoxMapSizeAuto
			// 
			checkBoxMapSizeAuto.AutoSize = true;
			checkBoxMapSizeAuto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxMapSizeAuto.Location = new System.Drawing.Point(230, 181);
			checkBoxMapSizeAuto.Name = "checkBoxMapSizeAuto";
			checkBoxMapSizeAuto.Size = new System.Drawing.Size(45, 17);
			checkBoxMapSizeAuto.TabIndex = 24;
			checkBoxMapSizeAuto.Text = "Auto";
			checkBoxMapSizeAuto.UseVisualStyleBackColor = true;
			checkBoxMapSizeAuto.Visible = false;
			// 
			// checkBoxShowElectrodes
			// 
			checkBoxShowElectrodes.AutoSize = true;
			checkBoxShowElectrodes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxShowElectrodes.Location = new System.Drawing.Point(15, 252);
			checkBoxShowElectrodes.Name = "checkBoxShowElectrodes";
			checkBoxShowElectrodes.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			checkBoxShowElectrodes.Size = new System.Drawing.Size(103, 17);
			checkBoxShowElectrodes.TabIndex = 23;
			checkBoxShowElectrodes.Text = "Show Electrodes";
			checkBoxShowElectrodes.UseVisualStyleBackColor = true;
			// 
			// comboBoxMapContourInterval
			// 
			comboBoxMapContourInterval.DropDownHeight = 200;
			comboBoxMapContourInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxMapContourInterval.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxMapContourInterval.FormattingEnabled = true;
			comboBoxMapContourInterval.IntegralHeight = false;
			comboBoxMapContourInterval.Location = new System.Drawing.Point(230, 41);
			comboBoxMapContourInterval.Name = "comboBoxMapContourInterval";
			comboBoxMapContourInterval.Size = new System.Drawing.Size(63, 21);
			comboBoxMapContourInterval.TabIndex = 22;
			// 
			// label12
			// 
			label12.AutoSize = true;
			label12.Location = new System.Drawing.Point(17, 183);
			label12.Name = "label12";
			label12.Size = new System.Drawing.Size(66, 13);
			label12.TabIndex = 20;
			label12.Text = "Size (W x H)";
			// 
			// checkBoxMapInvertColorMap
			// 
			checkBoxMapInvertColorMap.AutoSize = true;
			checkBoxMapInvertColorMap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxMapInvertColorMap.Location = new System.Drawing.Point(230, 14);
			checkBoxMapInvertColorMap.Name = "checkBoxMapInvertColorMap";
			checkBoxMapInvertColorMap.Size = new System.Drawing.Size(50, 17);
			checkBoxMapInvertColorMap.TabIndex = 19;
			checkBoxMapInvertColorMap.Text = "Invert";
			checkBoxMapInvertColorMap.UseVisualStyleBackColor = true;
			// 
			// checkBoxMapMinimumAuto
			// 
			checkBoxMapMinimumAuto.AutoSize = true;
			checkBoxMapMinimumAuto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxMapMinimumAuto.Location = new System.Drawing.Point(230, 139);
			checkBoxMapMinimumAuto.Name = "checkBoxMapMinimumAuto";
			checkBoxMapMinimumAuto.Size = new System.Drawing.Size(45, 17);
			checkBoxMapMinimumAuto.TabIndex = 18;
			checkBoxMapMinimumAuto.Text = "Auto";
			checkBoxMapMinimumAuto.UseVisualStyleBackColor = true;
			checkBoxMapMinimumAuto.CheckedChanged += new System.EventHandler(this.OnCheckBoxMapMinimumAuto);
			// 
			// checkBoxMapMaximumAuto
			// 
			checkBoxMapMaximumAuto.AutoSize = true;
			checkBoxMapMaximumAuto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxMapMaximumAuto.Location = new System.Drawing.Point(230, 112);
			checkBoxMapMaximumAuto.Name = "checkBoxMapMaximumAuto";
			checkBoxMapMaximumAuto.Size = new System.Drawing.Size(45, 17);
			checkBoxMapMaximumAuto.TabIndex = 17;
			checkBoxMapMaximumAuto.Text = "Auto";
			checkBoxMapMaximumAuto.UseVisualStyleBackColor = true;
			checkBoxMapMaximumAuto.CheckedChanged += new System.EventHandler(this.OnCheckBoxMapMaximumAuto);
			// 
			// comboBoxMapArrows
			// 
			comboBoxMapArrows.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxMapArrows.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxMapArrows.FormattingEnabled = true;
			comboBoxMapArrows.Location = new System.Drawing.Point(108, 69);
			comboBoxMapArrows.Name = "comboBoxMapArrows";
			comboBoxMapArrows.Size = new System.Drawing.Size(106, 21);
			comboBoxMapArrows.TabIndex = 16;
			// 
			// comboBoxMapContour
			// 
			comboBoxMapContour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxMapContour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxMapContour.FormattingEnabled = true;
			comboBoxMapContour.Location = new System.Drawing.Point(108, 41);
			comboBoxMapContour.Name = "comboBoxMapContour";
			comboBoxMapContour.Size = new System.Drawing.Size(106, 21);
			comboBoxMapContour.TabIndex = 15;
			// 
			// comboBoxMapInterpolation
			// 
			comboBoxMapInterpolation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxMapInterpolation.FormattingEnabled = true;
			comboBoxMapInterpolation.Location = new System.Drawing.Point(108, 207);
			comboBoxMapInterpolation.Name = "comboBoxMapInterpolation";
			comboBoxMapInterpolation.Size = new System.Drawing.Size(106, 21);
			comboBoxMapInterpolation.TabIndex = 14;
			// 
			// comboBoxMapColorMap
			// 
			comboBoxMapColorMap.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxMapColorMap.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			comboBoxMapColorMap.FormattingEnabled = true;
			comboBoxMapColorMap.Location = new System.Drawing.Point(108, 13);
			comboBoxMapColorMap.Name = "comboBoxMapColorMap";
			comboBoxMapColorMap.Size = new System.Drawing.Size(106, 21);
			comboBoxMapColorMap.TabIndex = 13;
			// 
			// label8
			// 
			label8.AutoSize = true;
			label8.Location = new System.Drawing.Point(17, 71);
			label8.Name = "label8";
			label8.Size = new System.Drawing.Size(39, 13);
			label8.TabIndex = 10;
			label8.Text = "Arrows";
			// 
			// label7
			// 
			label7.AutoSize = true;
			label7.Location = new System.Drawing.Point(17, 44);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(44, 13);
			label7.TabIndex = 9;
			label7.Text = "Contour";
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(17, 210);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(65, 13);
			label4.TabIndex = 3;
			label4.Text = "Interpolation";
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(17, 17);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(55, 13);
			label3.TabIndex = 2;
			label3.Text = "Color Map";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(17, 141);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(48, 13);
			label2.TabIndex = 1;
			label2.Text = "Minimum";
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(17, 114);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(51, 13);
			label1.TabIndex = 0;
			label1.Text = "Maximum";
			// 
			// numericUpDownSize
			// 
			numericUpDownSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			numericUpDownSize.Location = new System.Drawing.Point(108, 179);
			numericUpDownSize.Maximum = new decimal(new int[] {
            200,
            0,
            0,
            0});
			numericUpDownSize.Name = "numericUpDownSize";
			numericUpDownSize.ReadOnly = true;
			numericUpDownSize.Size = new System.Drawing.Size(106, 20);
			numericUpDownSize.TabIndex = 21;
			numericUpDownSize.ValueMinHeight = 0;
			numericUpDownSize.ValueMinWidth = 0;
			numericUpDownSize.ValueScaleFactor = 0;
			// 
			// numericUpDownMapMinimum
			// 
			numericUpDownMapMinimum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			numericUpDownMapMinimum.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			numericUpDownMapMinimum.Location = new System.Drawing.Point(108, 137);
			numericUpDownMapMinimum.Maximum = new decimal(new int[] {
            15000,
            0,
            0,
            0});
			numericUpDownMapMinimum.Minimum = new decimal(new int[] {
            15000,
            0,
            0,
            -2147483648});
			numericUpDownMapMinimum.Name = "numericUpDownMapMinimum";
			numericUpDownMapMinimum.Size = new System.Drawing.Size(106, 20);
			numericUpDownMapMinimum.TabIndex = 12;
			numericUpDownMapMinimum.Unit = null;
			// 
			// numericUpDownMapMaximum
			// 
			numericUpDownMapMaximum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			numericUpDownMapMaximum.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			numericUpDownMapMaximum.Location = new System.Drawing.Point(108, 110);
			numericUpDownMapMaximum.Maximum = new decimal(new int[] {
            15000,
            0,
            0,
            0});
			numericUpDownMapMaximum.Minimum = new decimal(new int[] {
            15000,
            0,
            0,
            -2147483648});
			numericUpDownMapMaximum.Name = "numericUpDownMapMaximum";
			numericUpDownMapMaximum.Size = new System.Drawing.Size(106, 20);
			numericUpDownMapMaximum.TabIndex = 11;
			numericUpDownMapMaximum.Unit = null;
			// 
			// tabPageData
			// 
			tabPageData.BackColor = System.Drawing.Color.Transparent;
			tabPageData.Controls.Add(comboBoxShowTimeStamp);
			tabPageData.Controls.Add(label9);
			tabPageData.Controls.Add(groupBoxInterpolation);
			tabPageData.Location = new System.Drawing.Point(4, 22);
			tabPageData.Name = "tabPageData";
			tabPageData.Padding = new System.Windows.Forms.Padding(3);
			tabPageData.Size = new System.Drawing.Size(306, 281);
			tabPageData.TabIndex = 0;
			tabPageData.Text = "Data";
			tabPageData.UseVisualStyleBackColor = true;
			// 
			// comboBoxShowTimeStamp
			// 
			comboBoxShowTimeStamp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxShowTimeStamp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxShowTimeStamp.FormattingEnabled = true;
			comboBoxShowTimeStamp.Location = new System.Drawing.Point(131, 121);
			comboBoxShowTimeStamp.Name = "comboBoxShowTimeStamp";
			comboBoxShowTimeStamp.Size = new System.Drawing.Size(145, 21);
			comboBoxShowTimeStamp.TabIndex = 7;
			// 
			// label9
			// 
			label9.AutoSize = true;
			label9.Location = new System.Drawing.Point(29, 123);
			label9.Name = "label9";
			label9.Size = new System.Drawing.Size(93, 13);
			label9.TabIndex = 6;
			label9.Text = "Show Time Stamp";
			// 
			// groupBoxInterpolation
			// 
			groupBoxInterpolation.Controls.Add(comboBoxChannelInterpolation);
			groupBoxInterpolation.Controls.Add(comboBoxDataInterpolation);
			groupBoxInterpolation.Controls.Add(label6);
			groupBoxInterpolation.Controls.Add(label5);
			groupBoxInterpolation.Location = new System.Drawing.Point(14, 10);
			groupBoxInterpolation.Name = "groupBoxInterpolation";
			groupBoxInterpolation.Size = new System.Drawing.Size(278, 89);
			groupBoxInterpolation.TabIndex = 5;
			groupBoxInterpolation.TabStop = false;
			groupBoxInterpolation.Text = "Interpolation";
			// 
			// comboBoxChannelInterpolation
			// 
			comboBoxChannelInterpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxChannelInterpolation.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			comboBoxChannelInterpolation.FormattingEnabled = true;
			comboBoxChannelInterpolation.Location = new System.Drawing.Point(117, 52);
			comboBoxChannelInterpolation.Name = "comboBoxChannelInterpolation";
			comboBoxChannelInterpolation.Size = new System.Drawing.Size(145, 21);
			comboBoxChannelInterpolation.TabIndex = 4;
			// 
			// comboBoxDataInterpolation
			// 
			comboBoxDataInterpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxDataInterpolation.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			comboBoxDataInterpolation.FormattingEnabled = true;
			comboBoxDataInterpolation.Location = new System.Drawing.Point(117, 24);
			comboBoxDataInterpolation.Name = "comboBoxDataInterpolation";
			comboBoxDataInterpolation.Size = new System.Drawing.Size(145, 21);
			comboBoxDataInterpolation.TabIndex = 1;
			// 
			// label6
			// 
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(14, 54);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(84, 13);
			label6.TabIndex = 3;
			label6.Text = "Missing Channel";
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(14, 27);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(68, 13);
			label5.TabIndex = 2;
			label5.Text = "Missing Data";
			// 
			// tabControl
			// 
			tabControl.Controls.Add(tabPageData);
			tabControl.Controls.Add(tabPageMap);
			tabControl.Location = new System.Drawing.Point(12, 12);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new System.Drawing.Size(314, 307);
			tabControl.TabIndex = 0;
			// 
			// MapCreatorDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(336, 390);
			this.ControlBox = false;
			this.Controls.Add(tabControl);
			this.Controls.Add(button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "MapCreatorDlg";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Map Settings";
			this.TopMost = true;
			tabPageMap.ResumeLayout(false);
			tabPageMap.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(numericUpDownSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numericUpDownMapMinimum)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numericUpDownMapMaximum)).EndInit();
			tabPageData.ResumeLayout(false);
			tabPageData.PerformLayout();
			groupBoxInterpolation.ResumeLayout(false);
			groupBoxInterpolation.PerformLayout();
			tabControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
