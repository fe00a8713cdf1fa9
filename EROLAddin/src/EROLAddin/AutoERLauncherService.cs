/*
 * Polls on a timer, constructed with an interval of 10000, and on each tick asks AddinApp to
 * launch the responder service. An Exception result increments isRunningErrors, and every other
 * failure result increments otherErrors. A failed launch triggers an extra base tick only when
 * block is false. Launched, SuccessNoStart and a null result add no count and trigger no extra
 * tick.
 */
using System;

using FendeLio;
using FendeLio.Launcher;

namespace EROLAddin
{
	class AutoERLauncherService : PollingService
	{
		int isRunningErrors;
		int otherErrors;

		public AutoERLauncherService()
			: base(10000)
		{
			
		}

		protected override void TimerProc(object sender, EventArgs e)
		{
			AddinApp addin = AddinApp.Instance;
			if (addin == null)
				return;

			// block is false when isRunningErrors is 1 to 5, and otherwise when otherErrors is 0;
			// on the first tick both are 0, so block is false, and after one non-exception failure
			// with no exceptions it becomes true.
			bool block = true;

			if (isRunningErrors > 0 && isRunningErrors < 6)
				block = false;
			else if (otherErrors < 1)
				block = false;

			m_log.DebugFormat("Running ERService launcher with showErrors={0}", block.ToString());
			LauncherResult? ret = addin.LaunchERService(false, block);

			bool tryAgain = false;
			if (ret.HasValue && ret.HasValue)
			{
				switch (ret.Value)
				{
					case LauncherResult.Launched:
					case LauncherResult.SuccessNoStart:
						break;

					case LauncherResult.Exception:
						this.isRunningErrors += 1;
						tryAgain = true;
						break;

					default:
						this.otherErrors += 1;
						tryAgain = true;
						break;
				}
			}

			// A failure whose tick ran with block set is not retried at once.
			tryAgain = tryAgain && !block;

			if (tryAgain)
			{
				base.TimerProc(sender, e);
			}

			m_log.DebugFormat("AutoERLauncherService tick complete - res={0}; isRunningErrors={1}; otherErrors={2}; tryAgain={3}",
				ret.HasValue && ret.HasValue ? ret.Value.ToString() : "null", this.isRunningErrors, this.otherErrors, tryAgain);
		}
	}
}
