/*
 * A message kind that carries a value back to its sender: its Run passes the value to SetResult,
 * and the sender then reads it through Result.
 */
namespace FendeLio.AddinComm
{
	/// A message that will be returned to the sender
	public abstract class ACResultMessage : ACMessage 
	{
		protected ACResultMessage() : base() { }
		protected ACResultMessage(int maxExecTime) : base(maxExecTime) { }
		
		object result;
		
		public override bool IsVoid() { return false; }
		
		public object Result { get { return result; } }
		/// <summary>
		/// This also marks the message COMPLETED, so a subclass's Run needs no separate SetState
		/// call.
		/// </summary>
		internal void SetResult(object result) { this.result = result; SetState(ACMessageState.COMPLETED); }

		public override string ToString()
		{
			return "ACResultMessage - " + base.ToString();
		}
	}
}
