using JaldeMex.CCTV;

using System;
using System.Collections.Generic;
using System.IO;

using System.Windows.Forms;

namespace JaldeMex.CCTV.UI.Export
{
    /// <summary>
    /// Export details page.
    /// This will provide path details, package name for the export  and arbitrary note fields for the Export task,
    /// </summary>
    public partial class RCExportPageDetails : UserControl
    {
        #region Member Variables

        private bool m_pathSet;
        private bool m_nameSet;
        private bool m_notesSet;

        #endregion


        #region Constructor

        /// <summary>
        /// call IntializeComponent () adn also Clear () to intialize everything
        /// </summary>
        public RCExportPageDetails()
        {

            InitializeComponent();
            // ClearControl must run after InitializeComponent because it writes to the text boxes.
            ClearControl();

        }

        #endregion

        #region Methods

        /// <summary>
        /// Validate FileNAme
        /// </summary>
        private static bool ValidFileName( string filename )
        {

            // there are valid file-system names,
            // we want those names that are also
            // disk/CD-ROM friendly
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();

            // file names cannot be empty
            if ( String.IsNullOrEmpty( filename ) ) return false;

            // file names cannot contain
            // the invalid chars
            if ( filename.IndexOfAny( invalidFileNameChars ) > -1 ) return false;

            return true;

        }

        #endregion

        #region Event Hanlers

        /// <summary>
        /// This Event is Fired when the user clicks the Browse button, It will dispaly Path 
        /// </summary>
        private void OnBrowseClick( object sender, EventArgs e )
        {

            // launch the "new folder" dialog
            FolderBrowserDialog fbDlg = new FolderBrowserDialog();

            fbDlg.ShowNewFolderButton = true;
            fbDlg.RootFolder = Environment.SpecialFolder.MyComputer;

            // copy the result from the dialog to our text box
            DialogResult result = fbDlg.ShowDialog();
            if ( result == DialogResult.OK )
            {

                // Setting the text raises OnPathChanged; since the box is read-only, this is the
                // only way m_pathSet becomes true.
                m_tbPath.Text = fbDlg.SelectedPath;

            }

        }

        /// <summary>
        /// This event occurs whenever now path is Chosen
        /// </summary>
        private void OnPathChanged( object sender, EventArgs e )
        {

            m_pathSet = true;

        }

        /// <summary>
        /// This event occur the user has entered an arbitrary Export Note.
        /// </summary>
        private void OnNotesChanged( object sender, EventArgs e )
        {

            m_notesSet = true;

        }

        /// <summary>
        /// This event occurs when the package name changes; if the name
        /// is invalid the user is told and the first invalid character is removed
        /// </summary>
        private void OnPackageNameChanged( object sender, EventArgs e )
        {

            if ( ValidFileName( m_tbPackageName.Text ) )
            {

                m_nameSet = true;

            }
            // no error, but no file name either
            else if ( String.IsNullOrEmpty( m_tbPackageName.Text ) )
            {

                m_nameSet = false;

            }
            else
            {
                // a pity, invalid name
                int badIndex = m_tbPackageName.Text.IndexOfAny( System.IO.Path.GetInvalidFileNameChars() );
                MessageBox.Show( string.Format( Properties.Resources.ExportPackageNameError + "{0}", m_tbPackageName.Text[ badIndex ] ),
                    Properties.Resources.ExportPackageNameErrorBox,
                    MessageBoxButtons.OK, MessageBoxIcon.Error );

                // Removing the character raises TextChanged again, so this handler re-enters on
                // the shorter text; e.g. "clip?" reports '?' and becomes "clip".
                m_tbPackageName.Text = m_tbPackageName.Text.Remove( badIndex, 1 );

                // Recomputed after the nested pass, because the shortened text may be empty or
                // still invalid.
                m_nameSet = ValidFileName( m_tbPackageName.Text );

            }

        }

        #endregion

        #region Event Properties

        /// <summary>
        /// Writing the prompt texts raises the TextChanged handlers, which set the flags; the flags
        /// are therefore reset only after all three assignments.
        /// </summary>
        public void ClearControl()
        {

            // this being the case,
            // call it clear!
            m_tbPath.Text = "";
            m_tbTaskNote.Text = Properties.Resources.ExportEnterOptionalExportPackageNotes;
            m_tbPackageName.Text = Properties.Resources.ExportEnterExportPackageNamePrompt;
            m_notesSet = false;
            m_pathSet = false;
            m_nameSet = false;

        }

        public bool IsValid()
        {

            // Notes are optional and do not count towards validity.
            return m_nameSet && m_pathSet;

        }

        /// <summary>
        /// user selected Export Package Name
        /// </summary>
        public string PackageName
        {

            get
            {

                // Until the user edits the name, the box holds the prompt text, which is never
                // returned.
                if ( m_nameSet )
                {

                    return m_tbPackageName.Text;

                }
                else
                {

                    return "";

                }

            }

        }

        /// <summary>
        /// Slected Export Task File
        /// </summary>
        public string Path
        {

            get
            {

                if ( m_pathSet )
                {

                    return m_tbPath.Text;

                }
                else
                {

                    return "";

                }

            }

        }

        /// <summary>
        /// Notes
        /// </summary>
        public string Notes
        {

            get
            {

                if ( m_notesSet )
                {

                    return m_tbTaskNote.Text;

                }
                else
                {

                    return "";

                }

            }

        }

        #endregion
    }
}
