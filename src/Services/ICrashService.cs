/*
 * Contract through which code hands a caught exception to a crash logger.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Services
{
    public interface ICrashService
    {
        void LogException(Exception e);
    }
}
