/*
 * Builds a grid of numbered PTZ preset buttons under a header label and tracks whether each preset
 * is set. The row count comes from PresetCount and ColumnCount, and changing either rebuilds the
 * whole grid through LayoutItems, which also clears every set flag. A quick click on a preset that
 * is already set raises PresetSelected. Holding a preset button down until the two-second timer
 * fires toggles that preset's set state and raises PresetSet or PresetUnset. SetPreset stores the
 * set state in m_presetSetState, indexed by preset number, and mirrors it in each button's color
 * and tooltip.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JaldeMex.CCTV.UI
{
	public class RCPtzPresetStrip : RCCommandItemToolStrip
	{
		private const int DefColumnCount = 2;
		private const int DefPresetCount = 24;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Timer m_timer;

		/// <summary>
		/// Holds one flag per preset, indexed by preset number. LayoutItems rebuilds it to all
		/// false, so after a layout its length equals PresetCount.
		/// </summary>
		private List<bool> m_presetSetState  = new List<bool>();

		private Color m_foreColor = Color.White;
		private Color m_activeColor = Color.LightGreen;
		private Color m_setColor = Color.Green;
		private Color m_unsetColor = Color.DimGray;

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// m_timer
			// 
			this.m_timer.Interval = 2000;
			this.m_timer.Tick += new System.EventHandler(this.OnTimerTick);
			this.ResumeLayout(false);

		}
		#endregion

		private event RCCommandItemHandler m_presetSelectedEvent;
		private event RCCommandItemHandler m_presetSetEvent;
		private event RCCommandItemHandler m_presetUnsetEvent;

		/// <summary>
		/// Holds the arguments of the button currently held down. It is set on mouse down and
		/// cleared on mouse up or after the timer fires, so a non-null value at tick time means the
		/// press lasted the full interval.
		/// </summary>
		private RCCommandItemArgs m_itemPressed;

		private int m_numPresets;

		public RCPtzPresetStrip()
		{
			InitializeComponent();
			this.PresetCount = DefPresetCount;
		}

		/// <summary>
		/// Row 0 holds the header label, which is why button rows start at 1 below.
		/// </summary>
		private void LayoutItems()
		{
			m_presetSetState.Clear();
			for( int i = 0; i < PresetCount; i++ )
			{
				m_presetSetState.Add( false );
			}
			
			SuspendLayout();
			Items.Clear();

			ToolStripLabel label = new ToolStripLabel();
			label.DisplayStyle = ToolStripItemDisplayStyle.Text;
			label.Text = Properties.Resources.PresetTopLabel;
			base.SetToolTip( label, null );
			label.Size = new Size( 30, 30 );
			label.ForeColor = m_foreColor;
			label.BackColor = m_setColor;
			this.Insert( 0, 0, base.ColumnCount, 1, label, null, null );

			for ( int j = 1; j < base.RowCount; j ++ )
			{
				for ( int i = 0; i < base.ColumnCount; i++ )
				{
					// Presets fill the grid row by row, left to right. With 2 columns, cell i=1,
					// j=3 gives 1 + 2*2 + 0 = preset 5, which is shown as "6" because the label
					// adds 1 - MinPreset. Cells past PresetCount in the last row stay empty
					// because IsValidPreset rejects them.
					int preset = i + ( j - 1 ) * ColumnCount + MinPreset;
					if ( IsValidPreset( preset ) )
					{
						ToolStripButton presetButton = new ToolStripButton();
						presetButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
						int label_encoder = preset + ( 1 - MinPreset );
						presetButton.Text = label_encoder.ToString();
						presetButton.Name = String.Format(Properties.Resources.PresetButtonLabel, label_encoder );
						presetButton.Size = new Size( 30, 30 );
						presetButton.ForeColor = m_foreColor;
						presetButton.BackColor = m_unsetColor;
						presetButton.Checked = false;
						// The preset number is passed as the command data, which the click,
						// mouse-down and timer handlers later cast back to int.
						this.Insert( i, j, presetButton, "PTZ_PresetSeekPreset", preset );
						this.SetToolTip( presetButton, Properties.Resources.PresetNotSet );
					}
				}
			}
			ResumeLayout();
		}

		private void OnTimerTick( object sender, EventArgs e )
		{
			// Stopping the timer first makes it fire only once per press.
			m_timer.Stop();
			if ( m_itemPressed != null )
			{
				int presetNum = (int)m_itemPressed.Data;
				if ( IsPresetSet( presetNum ) )
				{
					SetPreset( presetNum, false );
					if ( m_presetUnsetEvent != null )
						m_presetUnsetEvent( this, m_itemPressed );
				}
				else
				{
					SetPreset( presetNum, true );
					if ( m_presetSetEvent != null )
						m_presetSetEvent( this, m_itemPressed );
				}
				m_itemPressed = null;
			}
		}
		
		[Category("Ptz Presets")]
		[Browsable( true )]
		public event RCCommandItemHandler PresetSelected
		{
			add { m_presetSelectedEvent += value; }
			remove { m_presetSelectedEvent -= value; }
		}
		
		[Category("Ptz Presets")]
		[Browsable( true )]
		public event RCCommandItemHandler PresetSet
		{
			add { m_presetSetEvent += value; }
			remove { m_presetSetEvent -= value; }
		}

		[Category("Ptz Presets")]
		[Browsable( true )]
		public event RCCommandItemHandler PresetUnset
		{
			add { m_presetUnsetEvent += value; }
			remove { m_presetUnsetEvent -= value; }
		}

		protected override void OnCommandItemClicked( RCCommandItemArgs args )
		{
			// Only preset buttons are handled here; other commands return without reaching the
			// base handler.
			if ( args.Command != "PTZ_PresetSeekPreset" )
				return;

			// Clicking an unset preset raises nothing here; it must first be set with a long
			// press.
			int presetNum = (int)args.Data;
			if ( IsPresetSet( presetNum ) && m_presetSelectedEvent != null )
				m_presetSelectedEvent( this, args );
			
			base.OnCommandItemClicked( args );
		}

		protected override void OnCommandItemMouseDown( RCCommandItemArgs args )
		{
			if ( args.Command != "PTZ_PresetSeekPreset" )
				return;

			m_itemPressed = args;
			m_timer.Start();
			base.OnCommandItemMouseDown( args );
		}
		
		protected override void OnCommandItemMouseUp( RCCommandItemArgs args )
		{
			if ( args.Command != "PTZ_PresetSeekPreset" )
				return;
			
			// Releasing the button before the interval elapses cancels the pending toggle.
			m_itemPressed = null;
			m_timer.Stop();
			base.OnCommandItemMouseUp( args );
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try 
			{
				if( disposing && (components != null) )
					components.Dispose();
			}
			finally 
			{
				base.Dispose( disposing );
			}
		}

		protected bool IsValidPreset( int presetNum )
		{
			return presetNum >= MinPreset && presetNum < ( MinPreset + PresetCount );
		}

		protected ToolStripButton GetPresetButton( int presetNum )
		{
			if ( !IsValidPreset( presetNum ) )
				return null;

			// This is the inverse of the layout mapping: with 2 columns, preset 5 gives column 5 %
			// 2 = 1 and row 5 / 2 + 1 = 3.
			int column = ( presetNum - MinPreset ) % base.ColumnCount;
			int row = ( presetNum - MinPreset ) / base.ColumnCount + 1;
			return base.GetItemInCell( column, row ) as ToolStripButton;
		}

		[Category("Appearance")]
		[Browsable( true )]
		public int MinPreset
		{
			get { return 0; }
		}

		[Category("Appearance")]
		[DefaultValue( DefColumnCount )]
		[Browsable( true )]
		public new int ColumnCount
		{
			get { return base.ColumnCount; }
			set 
			{ 
				base.ColumnCount = value;
				// Reassigning PresetCount recomputes RowCount for the new column count and
				// rebuilds the grid, which clears every set flag.
				PresetCount = m_numPresets;
			}
		}
		
		[DefaultValue( DefPresetCount )]
		[Category("Appearance")]
		[Browsable( true )]
		public int PresetCount
		{
			get { return m_numPresets; }
			set 
			{ 
				m_numPresets = value;
				// Keeps the division below from using a column count of zero or less.
				if ( ColumnCount <= 0 )
					base.ColumnCount = DefColumnCount;

				// With the default 24 presets and 2 columns, ceil(24/2) = 12 button rows, and one
				// label row makes RowCount 13. With 5 presets in 2 columns, the result is 3 + 1 =
				// 4.
				int extra = (int)Math.Ceiling( m_numPresets / (double)ColumnCount);

				// make room for label
				extra ++;

				base.RowCount = extra;
				LayoutItems();
			}
		}

		public bool IsPresetSet( int presetNum )
		{
			if ( !IsValidPreset( presetNum ) )
				return false;		

			// The list index equals the preset number because MinPreset returns 0.
			return m_presetSetState[ presetNum ];
		}

		public void SetPreset( int presetNum, bool set )
		{
			if ( !IsValidPreset( presetNum ) )
				return;
			
			// The flag is stored even if no button is found; otherwise the button's tooltip and
			// color are updated to match it.
			m_presetSetState[ presetNum ] = set;

			ToolStripButton stripItem = GetPresetButton( presetNum );
			if ( stripItem == null )
				return;

			base.SetToolTip( stripItem, ( set ) ? Properties.Resources.PresetSet : Properties.Resources.PresetNotSet );
			stripItem.BackColor = ( set ) ? m_setColor : m_unsetColor;
			stripItem.Invalidate();
		}
	}
}
