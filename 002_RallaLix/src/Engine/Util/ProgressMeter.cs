/*
 * Turns numbered stage events into a percentage and forwards it, with elapsed milliseconds, to a
 * wrapped listener. Fixed stages jump to set percentages, while stages 20 and 40 creep forward.
 * Repeated reports with the same percent and stage are dropped. Its own ProgressUpdate does
 * nothing, so updates sent to the meter itself are ignored.
 */
#nullable disable
using RallaLix.Java.Lang;
namespace RallaLix.Engine.Util
{
	public class ProgressMeter : ProgressListener
	{
		private ProgressListener listener;

		private float progress;

		private float subStepIncrement;

		private long startTime;

		private int lastMessageId;

		private int lastProgress;

		private const int Stage1Percent = 1;

		private const int Stage2Percent = 25;

		private const int Stage3Percent = 30;

		private const int LayoutLimitPercent = 60;

		private const int Stage5Percent = 69;

		private const int Stage6Percent = 94;

		private const int MaxPercent = 100;

		private const int Stage7Percent = 69;

		public ProgressMeter(ProgressListener listener)
		{
			progress = 0;
			lastMessageId = -1;
			lastProgress = -1;
			startTime = JSystem.CurrentTimeMillis();
			this.listener = listener;
		}

		public virtual void Update(int ID, string message)
		{
			if (this.listener == null)
			{
				return;
			}
			if (message == null)
			{
				message = "PD4ML conversion";
			}
			switch (ID)
			{
				case 0:
				{
					this.listener.ProgressUpdate(ID, 0, message, 0L);
					return;
				}

				case 5:
				{
					progress = 1;
					break;
				}

				case 10:
				{
					progress = 25;
					break;
				}

				case 15:
				{
					progress = 30;
					break;
				}

				case 20:
				{
					// Stage 20 adds one point per call only while below 60; from 30, thirty calls
					// reach 60, and later ones do nothing.
					if (progress < 60)
					{
						progress = progress + 1;
					}
					break;
				}

				case 25:
				{
					progress = 60;
					break;
				}

				case 30:
				{
					progress = 69;
					break;
				}

				case 40:
				{
					// With SetSubSteps(5) each call adds 5, so five calls take progress from 69 to
					// 94; without SetSubSteps the increment is 0.
					progress = progress + subStepIncrement;
					break;
				}

				case 55:
				{
					progress = 69;
					break;
				}

				case 45:
				{
					progress = 94;
					break;
				}

				case 50:
				{
					progress = 100;
					long duration = JSystem.CurrentTimeMillis() - startTime;
					// The reported time is milliseconds per percent point, formatted with no
					// decimals; 2000 ms at 100 gives 20. Completion always reports and skips the
					// last-report bookkeeping.
					float time = (progress > 0) ? (duration / progress) : 0;
					this.listener.ProgressUpdate(ID, MaxPercent, message + " ; " + JString.Replace(JString.Format("%.0f", [time]), ',', '.') + " msec", duration);
					return;
				}
			}
			// calculates duration
			long msec = JSystem.CurrentTimeMillis() - startTime;
			float time2 = (progress > 0) ? (msec / progress) : 0;
			// A report goes out only when the whole-number percent or the stage ID has changed
			// since the last one, which collapses repeated calls.
			if (lastProgress != JavaCast.ToInt(progress) || lastMessageId != ID)
			{
				
				this.listener.ProgressUpdate(ID, JavaCast.ToInt(progress), message + " ; " + JString.Replace(JString.Format("%.0f", [time2]), ',', '.') + " msec", msec);
			}
			lastProgress = JavaCast.ToInt(progress);
			lastMessageId = ID;
		}

		public virtual void SetSubSteps(int steps)
		{
			int actualSteps = JMath.Max(1, steps);
			// Non-positive step counts are treated as one, so the increment is at most 25 and
			// never divides by zero.
			subStepIncrement = (float)(25.0 / actualSteps);
		}

		public virtual void ProgressUpdate(int messageID, int progress, string message, long msec)
		{
		}
	}
}
