/*
 * Wraps log4net calls so every entry carries the name of the machine that wrote it. Each of the
 * five levels has the same three overloads, and each overload forwards to the matching method on
 * the ILog the caller passes in. Callers keep their own per-class logger, so the logger name in
 * the output still identifies the calling class; this class only shapes the message text.
 */
using System;

namespace SesameIntegrator
{
    internal class AppLogger
    {
        /// <summary>
        /// Exception-only overloads log the bare machine name as the message, with no colon, and
        /// pass the exception to log4net so the configured layout renders its stack trace.
        /// </summary>
        public static void Debug(log4net.ILog classLog, Exception ex)
        {
            classLog.Debug(Environment.MachineName, ex);
        }
        /// <summary>
        /// Text overloads build "MACHINE: msg". A null msg concatenates as empty and gives
        /// "MACHINE: ".
        /// </summary>
        public static void Debug(log4net.ILog classLog, string msg)
        {
            classLog.Debug(Environment.MachineName + ": " + msg);
        }
        public static void Debug(log4net.ILog classLog, string msg, Exception ex)
        {
            classLog.Debug(Environment.MachineName + ": " + msg, ex);
        }

        public static void Info(log4net.ILog classLog, Exception ex)
        {
            classLog.Info(Environment.MachineName, ex);
        }
        public static void Info(log4net.ILog classLog, string msg)
        {
            classLog.Info(Environment.MachineName + ": " + msg);
        }
        public static void Info(log4net.ILog classLog, string msg, Exception ex)
        {
            classLog.Info(Environment.MachineName + ": " + msg, ex);
        }

        public static void Warn(log4net.ILog classLog, Exception ex)
        {
            classLog.Warn(Environment.MachineName, ex);
        }
        public static void Warn(log4net.ILog classLog, string msg)
        {
            classLog.Warn(Environment.MachineName + ": " + msg);
        }
        public static void Warn(log4net.ILog classLog, string msg, Exception ex)
        {
            classLog.Warn(Environment.MachineName + ": " + msg, ex);
        }

        public static void Error(log4net.ILog classLog, Exception ex)
        {
            classLog.Error(Environment.MachineName, ex);
        }
        public static void Error(log4net.ILog classLog, string msg)
        {
            classLog.Error(Environment.MachineName + ": " + msg);
        }
        public static void Error(log4net.ILog classLog, string msg, Exception ex)
        {
            classLog.Error(Environment.MachineName + ": " + msg, ex);
        }

        public static void Fatal(log4net.ILog classLog, Exception ex)
        {
            classLog.Fatal(Environment.MachineName, ex);
        }
        public static void Fatal(log4net.ILog classLog, string msg)
        {
            classLog.Fatal(Environment.MachineName + ": " + msg);
        }
        public static void Fatal(log4net.ILog classLog, string msg, Exception ex)
        {
            classLog.Fatal(Environment.MachineName + ": " + msg, ex);
        }
    }
}
