/*
 * Gives audit-trail views a base control that lists the audit trail among its required services
 * and, on login, subscribes to the audit client's profile added, removed and updated events,
 * unsubscribing on logout. Each event is marshalled onto the control's thread before it reaches an
 * overridable hook, so subclasses only override those hooks and can touch the UI directly.
 */
#region Using
using System;
using System.Drawing;
using JaldeMex.CCTV.Client;

using System.Windows.Forms;
#endregion

namespace JaldeMex.CCTV.UI
{
	public class RCAuditControl : RCBaseControl
	{
		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

		}
		#endregion

		#region Instantiation
		public RCAuditControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Event Handlers
		private void PrivProfileAdded(	object sender,
										RCAuditProfileEventArgs args )
		{
			if( InvokeRequired )
			{
				// BeginInvoke queues this same handler with the original sender and args on the
				// control's thread and returns at once; when it runs there, InvokeRequired is
				// false and the hook is called.
				this.BeginInvoke( new RCAuditProfileEventHandler( PrivProfileAdded ), new object[]{ sender, args } );
			}
			else
			{
				OnProfileAdded( args );
			}
		}

		private void PrivProfileRemoved(	object sender,
											RCAuditProfileEventArgs args )
		{
			if( InvokeRequired )
			{
				this.BeginInvoke( new RCAuditProfileEventHandler( PrivProfileRemoved ), new object[]{ sender, args } );
			}
			else
			{
				OnProfileRemoved( args );
			}
		}

		private void PrivProfileUpdated( object sender, RCAuditProfileEventArgs args )
		{
			if( InvokeRequired )
			{
				this.BeginInvoke( new RCAuditProfileEventHandler( PrivProfileUpdated ), new object[]{ sender, args } );
			}
			else
			{
				OnProfileUpdated( args );
			}
		}
		#endregion

		#region Protected properties
		[System.ComponentModel.Browsable( false )]
		protected RCAuditClient AuditClient
		{
			get
			{
				// The client is fetched again on every access; the as cast yields null when the
				// result is not an RCAuditClient, which the login and logout handlers check for.
				return GetServiceClient( typeof( RCAuditClient ) ) as RCAuditClient;
			}
		}
		#endregion

		#region Service list methods
		protected override void ListRequiredServices( TypeList list )
		{
			list.Add( typeof( IRCAuditTrail ) );

			base.ListRequiredServices(list);
		}
		#endregion

		#region Logged-in/-out event handlers
		protected override void OnLoggedIn( EventArgs e )
		{
			if( AuditClient != null )
			{
				AuditClient.ProfileAdded += new RCAuditProfileEventHandler( PrivProfileAdded );
				AuditClient.ProfileRemoved += new RCAuditProfileEventHandler( PrivProfileRemoved );
				AuditClient.ProfileUpdated += new RCAuditProfileEventHandler( PrivProfileUpdated );
			}

			base.OnLoggedIn( e );
		}

		protected override void OnLoggedOut( EventArgs e )
		{
			if( AuditClient != null )
			{
				// Removing a freshly created delegate works because delegate equality compares
				// target and method, so it matches the one added at login.
				AuditClient.ProfileAdded -= new RCAuditProfileEventHandler( PrivProfileAdded );
				AuditClient.ProfileRemoved -= new RCAuditProfileEventHandler( PrivProfileRemoved );
				AuditClient.ProfileUpdated -= new RCAuditProfileEventHandler( PrivProfileUpdated );
			}

			base.OnLoggedOut( e );
		}
		#endregion

		#region Virtual methods
		/// <summary>
		/// Empty defaults, so subclasses override only the events they need.
		/// </summary>
		protected virtual void OnProfileAdded( RCAuditProfileEventArgs args ) {}
		protected virtual void OnProfileRemoved( RCAuditProfileEventArgs args ) {}
		protected virtual void OnProfileUpdated( RCAuditProfileEventArgs args ) {}
		#endregion
	}

}
