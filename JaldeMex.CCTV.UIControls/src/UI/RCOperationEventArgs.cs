using System;
using System.Windows.Forms;


namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Base of event related to drag and drop operations
    /// </summary>
    public abstract class RCOperationEventArgs : EventArgs
    {
        protected RCOperation m_operation;

        /// <summary>
        /// The operation related to this event.
        /// </summary>
        public RCOperation Operation
        {
            get { return m_operation; }
        }

        /// <summary>
        /// Any RCOperation is accepted here; the DragEnter and DragDrop subclasses narrow it.
        /// </summary>
        public RCOperationEventArgs( RCOperation op )
        {
            m_operation = op;
        }
    }

  /// <summary>
  /// Used for all except DragEnter and DragDrop
  /// </summary>
  public class RCOperationControlEventArgs : RCOperationEventArgs
  {
    object m_state;
    public object ControlState
    {
      get
      {
        return m_state;
      }
    }

    /// <summary>
    /// State is opaque to this class and passed through as the control supplied it.
    /// </summary>
    public RCOperationControlEventArgs( RCOperation op, object state )
      : base( op )
    {
      m_state = state;
    }
  }

  /// <summary>
  /// Use this class when the Operation == RCOperation.DragEnter.
  /// </summary>
  public class RCOperationDragEnterEventArgs : RCOperationEventArgs
  {
    DragEventArgs m_dragArgs;

    public DragEventArgs DragEventArgs
    {
      get
      {
        return m_dragArgs;
      }
    }

    public RCOperationDragEnterEventArgs( RCOperation op, DragEventArgs e )
      : base( op )
    {
      // Only DragEnter is accepted, so a handler that sees this type can rely on the drag data.
      // Any other operation throws ArgumentException.
      if ( op != RCOperation.DragEnter )
        throw new ArgumentException( "This constructor only handles DragEnter", "op" );

      m_dragArgs = e;
    }
  }

  /// <summary>
  /// Use this class when the Operation == RCOperation.DragDrop.
  /// </summary>
  public class RCOperationDragDropEventArgs : RCOperationEventArgs
  {
    DragEventArgs m_dragArgs;

    public DragEventArgs DragEventArgs
    {
      get
      {
        return m_dragArgs;
      }
    }

    public RCOperationDragDropEventArgs( RCOperation op, DragEventArgs e )
      : base( op )
    {
      // Only DragDrop is accepted. DragEnter and all other operations throw.
      if ( op != RCOperation.DragDrop )
        throw new ArgumentException( "This constructor only handles DragDrop", "op" );

      m_dragArgs = e;
    }
  }
}
