/*
 * Thin static wrapper over log4net: each call looks up the logger named for the given type and
 * forwards the message at the matching level. The three-argument Error also passes the exception,
 * so log4net records it with the message.
 */
using System;
using log4net;

namespace itask
{
    class Logger
    {
        public static void Error(Type t, string msg, Exception e) {
            ILog logger = LogManager.GetLogger(t);
            logger.Error(msg, e);
        }

        public static void Error(Type t, string msg)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Error(msg);
        }

        public static void Debug(Type t, string msg)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Debug(msg);
        }

        public static void Info(Type t, string msg)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Info(msg);
        }

        public static void Warn(Type t, string msg) {
            ILog logger = LogManager.GetLogger(t);
            logger.Warn(msg);
        }
    }
}
