/*
 * Five-level logging contract, Debug through Fatal, where each level takes a fmt string and a
 * params object array of arguments.
 */
namespace JaldeMex.CCTV {
    public interface IRCLogger {
        void Debug (string fmt, params object[] args);
        void Info (string fmt, params object[] args);
        void Warn (string fmt, params object[] args);
        void Error (string fmt, params object[] args);
        void Fatal (string fmt, params object[] args);
    } // IRCLogger
} // namespace JaldeMex.CCTV
