/*
 * Routes errors from the asynchronous base control into a typed, designer-visible Error event.
 * When no handler is subscribed, the error's exception is thrown instead of being lost. Otherwise
 * the event is raised asynchronously. The sealed base override converts every base error into
 * RCErrorEventArgs, so subclasses customise errors only through the typed overload.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
	public class RCAsyncControl : BaseAsyncControl
	{
		/// <summary>
		/// Key under which Error handlers are stored by AddHandler and RemoveHandler; OnError
		/// checks HasHandler with this same key.
		/// </summary>
		private const String ErrorEvent = "RCAsyncControl.ErrorEvent";

		[System.ComponentModel.Browsable(true), System.ComponentModel.Category("RapidCCTV")]
		public event RCErrorHandler Error
		{
			add { AddHandler(ErrorEvent,value); }
			remove { RemoveHandler(ErrorEvent,value); }
		}

		
		public RCAsyncControl()
		{
			InitializeComponent();
		}
		protected virtual void OnError(RCErrorEventArgs args)
		{
			if (!HasHandler(ErrorEvent))
			{
				// Exception was not handled --> throw it
				throw args.Exception;
			}
			else
			{
				CallEventAsync(ErrorEvent,args);
			}
		}
		/// <summary>
		/// Sealed so that every base error passes through the typed overload, carrying its
		/// Exception and Fatal flag across.
		/// </summary>
		protected override sealed void OnError(BaseAsyncErrorEventArgs args)
		{
			OnError(new RCErrorEventArgs(args.Exception,args.Fatal));
		}
		#region Component Designer generated code
		private System.ComponentModel.IContainer components = null;
		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// RCAsyncControl
			// 
			this.Name = "RCAsyncControl";
			this.ResumeLayout(false);
		}
		#endregion

		
		#region Component Designer generated code
		
		protected override void Dispose( bool disposing )
		{
			try
			{
				if(disposing)
				{
					if (components != null) 
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
		#endregion
		#endregion		
	}
}
