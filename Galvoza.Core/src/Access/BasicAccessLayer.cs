namespace Galvoza.Core.Access {
   using System;
   using System.Reflection;

   using Galvoza.Core.Utilities;
   using Galvoza.Core.Logging;
   using Galvoza.Core.Media;
   using Galvoza.Core.Messaging;

   /// <summary>
   /// Access layer that builds a tree of command handlers from methods marked with
   /// AccHandlerAttribute and routes commands by path through that tree.
   /// </summary>
   public abstract class BasicAccessLayer : IAccess, IDisposable {
      public abstract void SendEvent(AccEvent evt);

      #region internals

      private class CommandHandler {
         public CommandHandler(object eventTarget, MethodInfo mi) {
            // Handlers must have the shape AccResp Method(AccCmd); anything else fails
            // construction.
            if (mi.ReturnType != typeof(AccResp))
               throw new ArgumentException("Invalid method return type", "mi");
            if (mi.IsAbstract)
               throw new ArgumentException("Invalid method type", "mi");
            ParameterInfo[] piArr = mi.GetParameters();
            if (piArr.Length != 1)
               throw new ArgumentException("Invalid method param count", "mi");
            if (piArr[0].ParameterType != typeof(AccCmd))
               throw new ArgumentException("Invalid method param type", "mi");
            this.method = mi;
            this.eventTarget = eventTarget;
         }

         public AccResp Invoke(AccCmd command) {
            // Builds its own argument array on every call, so concurrent calls on one
            // handler do not share arguments.
            return (AccResp)method.Invoke(eventTarget, new object[] { command });
         }

         private object eventTarget;
         private MethodInfo method;
      }
      #endregion
      #region local data

      public const string MULTI_SPEC = "*";
      private STNode m_hdlTree = new STNode();
      private string m_name;
      private object m_lock;
      private bool m_isDisposed;

      #endregion
      #region ctor/dtor

      protected BasicAccessLayer(string accName) : this(new object(), accName) {
      }
      
      protected BasicAccessLayer(object lockObj, string accName) {
         LOG.INFO_SDK( "Constructing access layer: {0}", accName);
         if (lockObj == null || accName == null) {
            LOG.ERROR_SDK("Invalid lock object or access layer specified");
            throw new ArgumentNullException();
         }
         // The name must be a single root segment, because it serves as a prefix in GetLocalName
         // and GetGlobalName.
         if (!ResPath.IsRootPath(accName) || !ResPath.IsLeafPath(accName)) {
            LOG.ERROR_SDK("Not a valid Access Layer Name");
            throw new ArgumentException("Not a valid access layer name");
         }
         m_name = accName;
         m_lock = lockObj;

         // go through reflected methods and add hdlr for each
         BindingFlags bflags = (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
         // Runs in the base constructor, so handlers declared on derived types are found even
         // before their constructors have run.
         foreach (MethodInfo mi in GetType().GetMethods(bflags)) {
            object[] hdlArr = mi.GetCustomAttributes(typeof(AccHandlerAttribute), true);
            if (hdlArr == null || hdlArr.Length < 1)
               continue;
            foreach (AccHandlerAttribute hdlAttr in hdlArr) {
               CommandHandler cmdHdlr;
               try {
                  cmdHdlr = new CommandHandler(this, mi);
               }
               catch (Exception ex) {
                  LOG.ERROR_SDK("Handler has wrong signature: {0}", ex);
                  throw new Exception("Handler has wrong signature", ex);
               }
               ResPath tgtPath = new ResPath(hdlAttr.TargetPath+"/"+hdlAttr.Name);
               if (!tgtPath.IsAbsolute || !tgtPath.IsLeaf)
                  throw new Exception("Not a valid target path");

               STNode hdlNode = m_hdlTree.Root;
               for(int i=0; i<tgtPath.HopCount; i++) {
                  string hop = tgtPath[i];
                  if (hdlNode.Contains(hop))
                     hdlNode = hdlNode[hop];
                  else
                     hdlNode = hdlNode.AddNode(hop);
               }
               #region Troubleshoot

				// Two handlers mapping to the same path are a construction error rather than a
				// silent overwrite.
				if (hdlNode.Value != null)
				{
                  LOG.ERROR_EX("Already have a handler for {0}", tgtPath.ToString());
					throw new Exception("Already have a handler");
				}

               #endregion 

				hdlNode.Value = cmdHdlr;
            }
         }
         LOG.INFO_SDK("Access layer {0} constructed", accName);
      }

      #endregion
      #region protected methods

      protected string GetLocalName(string name) {
         if (!name.StartsWith(AccName))
            return name;
         return name.Substring(AccName.Length);
      }

      protected string GetGlobalName(string name) {
         if (name.StartsWith(AccName))
            return name;
         return AccName+name;
      }

      protected AccRouter Router {
         get { return AccRouter.GetInstance(); }
      }

      /// <summary>
      /// Checks whether the object has been disposed
      /// Throws ObjectDisposedException if so
      /// </summary>
      protected void CheckDisposed() {
         lock(SyncRoot) {
            if (m_isDisposed)
               throw new ObjectDisposedException(GetType().Name);
         }
      }

      protected bool IsDisposed {
         get { return m_isDisposed; }
      }

      protected object SyncRoot {
         get { return m_lock; }
      }

      #endregion
      #region IAccess Members

      public string AccName {
         get { return m_name; }
      }

      public AccResp SendCommand(AccCmd cmd) {
         //Cherched the handler tree for the command handler
         ResPath rp = new ResPath(cmd.AccessTarget+"/"+cmd.Name);
         STNode hdlNode = m_hdlTree.Root;
         for(int i=0; i<rp.HopCount; i++) {
            string hop = rp[i];
            if (hdlNode.Contains(hop))
               hdlNode = hdlNode[hop];
            else {
               // An unknown hop falls back to the "*" wildcard child; with no wildcard, the walk
               // stops at the deepest node it reached.
               if (!hdlNode.Contains(MULTI_SPEC))
                  break;
               hdlNode = hdlNode[MULTI_SPEC];
            }
         }
         if (hdlNode.Contains(cmd.Name))
            hdlNode = hdlNode[cmd.Name];
         // Climbs toward the root, preferring a sibling handler named after the command, so the
         // nearest ancestor handler catches commands on unmatched deeper paths.
         while(hdlNode.Value == null && hdlNode != hdlNode.Root)  {
            if (hdlNode.Parent.Contains(cmd.Name) && hdlNode.Parent[cmd.Name] != hdlNode)
               hdlNode = hdlNode.Parent[cmd.Name];
            else
               hdlNode = hdlNode.Parent;
         }
         if (hdlNode.Value == null)
            throw new Exception("Cannot handle command");
         return ((CommandHandler)hdlNode.Value).Invoke(cmd);
      }

      #endregion
      #region IAccess Members

      public abstract IMediaSource GetMediaSource(string target);

      public abstract IMediaSink GetMediaSink(string target);

      public virtual ISessionControl GetDeviceControl(string target) {
         throw new NotImplementedException("GetDeviceControl - Not implemented");
      }

      #endregion
      #region IDisposable Members

      /// <summary>
      /// Deriviates override this method to do custom actions
      /// This function is being called when disposing or finalizing
      /// Dispose(true) means that we need to release managed resources, and called from Dispose
      /// Dispose(false) means that we only need to release unmanages resources and called from 
      /// finalize and the managed resources in the object may no longer exists.
      /// </summary>
      /// <param name="disposing">can be true (from within dispose()) or false (from destructor)</param>
      protected virtual void Dispose(bool disposing) {
      }

      /// <summary>
      /// Dispose object
      /// Only called from within the program - like it should be like
      /// Inherited from IDisposal
      /// </summary>
      public void Dispose(){
         GC.SuppressFinalize(this);

         lock( SyncRoot ) {
            //Make sure we will not try dispose twice.
            if (!m_isDisposed){
               Dispose(true);
            }

            //remeber to set the dispose state to true.
            m_isDisposed = true;
         }
      }

      #endregion
   }
}
