/*
 * Routes logging through one logger taken from LogController, and adapts two external logger
 * interfaces onto it. The static LOG class keeps that logger in a shared field. Its static
 * constructor sets the field and also registers an InterfaceLogger with RCInterfaceLib, so
 * messages from that library come back through LOG with a fixed prefix. The level methods forward
 * a format string and its arguments to the logger, and the MDC methods pass straight to
 * LogController. The exception helpers log at ERROR and then throw, so a call to one never returns
 * normally.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using JaldeMex.Activate;

using Galvoza.NetMedEx.Utility.Logging;
using Galvoza.NetMedEx.Utility;


namespace JaldeMex.CCTV
{
    static class LOG
    {
        /// <summary>
        /// The name passed to LogController.GetLogger; every LOG call writes through the logger
        /// returned for it.
        /// </summary>
        const string LOG_NAME = "PelviVel";

        /// <summary>
        /// Shared by all level methods and assigned only in the static constructor, so it is set
        /// before any LOG member runs.
        /// </summary>
        static ILogger sm_logger;


        static LOG()
        {
            // Configure the client core logger
            sm_logger = LogController.GetLogger( LOG_NAME );

            // Registration happens the first time LOG is touched; from then on RCInterfaceLib
            // messages go through InterfaceLogger and back into the level methods below.
            RCInterfaceLib.SetLogger( new InterfaceLogger() );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static String GetCallerName()
        {
            return "";
        }




        /// <summary>
        /// NoInlining keeps this method as its own stack frame. Both branches make the same call,
        /// so deploy does not change what is logged, and the other level methods follow the same
        /// pattern.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void DEBUG( bool deploy, String fmt, params object[] args )
        {
            if ( deploy )
            {
                sm_logger.DEBUG( GetCallerName(), fmt, args );
            }
            else
            {
                sm_logger.DEBUG( GetCallerName(), fmt, args );
            }
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void INFO( bool deploy, String fmt, params object[] args )
        {
            if ( deploy )
            {
                sm_logger.INFO( GetCallerName(), fmt, args );
            }
            else
            {
                sm_logger.INFO( GetCallerName(), fmt, args );
            }
        }



        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void WARN( bool deploy, String fmt, params object[] args )
        {
            if ( deploy )
            {
                sm_logger.WARN( GetCallerName(), fmt, args );
            }
            else
            {
                sm_logger.WARN( GetCallerName(), fmt, args );
            }
        }



        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void ERROR( bool deploy, String fmt, params object[] args )
        {
            if ( deploy )
            {
                sm_logger.ERROR( GetCallerName(), fmt, args );
            }
            else
            {
                sm_logger.ERROR( GetCallerName(), fmt, args );
            }
        }




        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void FATAL( bool deploy, String fmt, params object[] args )
        {
            if ( deploy )
            {
                sm_logger.FATAL( GetCallerName(), fmt, args );
            }
            else
            {
                sm_logger.FATAL( GetCallerName(), fmt, args );
            }
        }


        /// <summary>
        /// LOG keeps no MDC state of its own; these four methods pass straight to LogController.
        /// </summary>
        public static void SetMDC( String name, String value )
        {
            LogController.SetMDC( name, value );
        }

        public static void RemoveMDC( String name )
        {
            LogController.RemoveMDC( name );
        }

        public static void ClearMDC()
        {
            LogController.ClearMDC();
        }

        public static String GetMDC( String name )
        {
            return LogController.GetMDC( name );
        }

        /// <summary>
        /// Each helper from here down logs the message at ERROR and then throws an exception of the
        /// matching type. The formatting helpers call String.Format once and reuse that text for
        /// both the log entry and the exception.
        /// </summary>
        public static void SecurityException( String fmt, params object[] args )
        {
            String msg = String.Format( fmt, args );
            LOG.ERROR( true, msg );
            throw new System.Security.SecurityException( msg );
        }

        public static void FileNotFound( String filename )
        {
            String msg = String.Format( "File '{0}' was not found", filename );
            LOG.ERROR( true, msg );
            throw new System.IO.FileNotFoundException( msg );
        }

        public static void AssertException( String fmt, params object[] args )
        {
            String msg = String.Format( fmt, args );
            LOG.ERROR( true, msg );
            throw new AssertException( msg );
        }

        public static void ArgumentException( String fmt, params object[] args )
        {
            String msg = String.Format( fmt, args );
            LOG.ERROR( true, msg );
            throw new System.ArgumentException( msg );
        }

        /// <summary>
        /// This helper passes the name as a format argument and uses it as the exception's
        /// parameter name. For example, ArgumentNullException("target") logs "Argument 'target' was
        /// null or zero" and throws with ParamName "target".
        /// </summary>
        public static void ArgumentNullException( String arg )
        {
            LOG.ERROR( true, "Argument '{0}' was null or zero", arg );
            throw new System.ArgumentNullException( arg );
        }

        public static void ArgumentOutOfRangeException( String arg )
        {
            LOG.ERROR( true, "Argument '{0}' was out of range", arg );
            throw new System.ArgumentOutOfRangeException( arg );
        }

        public static void InvalidOperationException( String fmt, params object[] args )
        {
            String msg = String.Format( fmt, args );
            LOG.ERROR( true, msg );
            throw new System.InvalidOperationException( msg );
        }

        /// <summary>
        /// The instance string becomes the exception's object name.
        /// </summary>
        public static void ObjectDisposed( String instance )
        {
            LOG.ERROR( true, "Object '{0}' has been disposed", instance );
            throw new ObjectDisposedException( instance );
        }
    }


    /// <summary>
    /// Adapter handed to RCInterfaceLib that puts LOG_CAT in front of each format. For example,
    /// Warn("lost {0}", 3) becomes LOG.WARN(true, "PelviVel: lost {0}", 3), with the arguments left
    /// unchanged.
    /// </summary>
    internal sealed class InterfaceLogger : IRCLogger
    {
        public const String LOG_CAT = "PelviVel: ";

        public void Info( String fmt, params object[] args )
        {
            LOG.INFO( true, LOG_CAT + fmt, args );
        }

        public void Debug( String fmt, params object[] args )
        {
            LOG.DEBUG( true, LOG_CAT + fmt, args );
        }

        public void Warn( String fmt, params object[] args )
        {
            LOG.WARN( true, LOG_CAT + fmt, args );
        }

        public void Fatal( String fmt, params object[] args )
        {
            LOG.FATAL( true, LOG_CAT + fmt, args );
        }

        public void Error( String fmt, params object[] args )
        {
            LOG.ERROR( true, LOG_CAT + fmt, args );
        }
    }

    /// <summary>
    /// Info and Debug calls are dropped; warnings, errors and fatal messages go to LOG with no
    /// prefix.
    /// </summary>
    internal class LicenseLogger : IRapidLogger
    {
        public void Info( string fmt, params object[] args )
        {
        }

        public void Debug( string fmt, params object[] args )
        {
        }

        public void Warn( string fmt, params object[] args )
        {
            LOG.WARN( true, fmt, args );
        }

        public void Fatal( string fmt, params object[] args )
        {
            LOG.FATAL( true, fmt, args );
        }

        public void Error( string fmt, params object[] args )
        {
            LOG.ERROR( true, fmt, args );
        }
    }
}
