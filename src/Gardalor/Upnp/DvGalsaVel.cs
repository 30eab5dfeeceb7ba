using System;
using System.Net;
using System.ComponentModel;

using Intel.UPNP;

namespace Gardalor.Upnp
{
	public class DvGalsaVel : Intel.UPNP.IUPnPService
	{
		public static string URN = global::Module.z<string>(336870905u);
		private DvGalsaVel._DvGalsaVel _S;
		/// <summary>
		/// Signature of the query action handler. Both outputs are out parameters, so any
		/// replacement handler must assign them or throw.
		/// </summary>
		public delegate void Delegate_get1(string str3, string str4, out byte[] byte2, out byte[] res2);
		private DvGalsaVel.OnStateVariableModifiedHandler imageDataModified;
		private DvGalsaVel.OnStateVariableModifiedHandler statusTextModified;
		private DvGalsaVel.OnStateVariableModifiedHandler replyDataModified;
		private DvGalsaVel.OnStateVariableModifiedHandler responseDataModified;
		private DvGalsaVel.OnStateVariableModifiedHandler bufferDataModified;
		private DvGalsaVel.OnStateVariableModifiedHandler descriptionModified;
		/// <summary>
		/// When this is set, it takes precedence over QueryData for every incoming query call, as
		/// shown in get1.
		/// </summary>
		public DvGalsaVel.Delegate_get1 External_get1;

		public delegate void Delegate_set1(byte[] byte1, out byte[] res1);
		/// <summary>
		/// When this is set, it takes precedence over UpdateData for every incoming update call, as
		/// shown in set1.
		/// </summary>
		public DvGalsaVel.Delegate_set1 External_set1;
		/// <summary>
		/// The other five events below follow the same lock-free pattern, each over its own backing
		/// field. When copying this block, keep the field inside CompareExchange the same as the
		/// one read before the loop.
		/// </summary>
		public event DvGalsaVel.OnStateVariableModifiedHandler OnStateVariableModified_b2
		{
			add
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.imageDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					// Adds the handler with a compare-and-swap retry loop so that concurrent
					// subscribers never overwrite each other. If another thread changed the field
					// between the read and the swap, CompareExchange returns that newer list and
					// the loop tries again against it.
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)CombineHandlers(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.imageDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
			remove
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.imageDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					// This is the same retry loop as for add. Removing a handler that was never
					// added leaves the list unchanged, and removing the last one sets the field to
					// null.
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)RemoveHandler(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.imageDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
		}
		public event DvGalsaVel.OnStateVariableModifiedHandler OnStateVariableModified_s4
		{
			add
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.statusTextModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)CombineHandlers(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.statusTextModified, updated, original);
				}
				while ((object)current != (object)original);
			}
			remove
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.statusTextModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)RemoveHandler(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.statusTextModified, updated, original);
				}
				while ((object)current != (object)original);
			}
		}
		public event DvGalsaVel.OnStateVariableModifiedHandler OnStateVariableModified_r1
		{
			add
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.replyDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)CombineHandlers(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.replyDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
			remove
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.replyDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)RemoveHandler(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.replyDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
		}
		public event DvGalsaVel.OnStateVariableModifiedHandler OnStateVariableModified_r2
		{
			add
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.responseDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)CombineHandlers(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.responseDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
			remove
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.responseDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)RemoveHandler(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.responseDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
		}
		public event DvGalsaVel.OnStateVariableModifiedHandler OnStateVariableModified_b1
		{
			add
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.bufferDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)CombineHandlers(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.bufferDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
			remove
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.bufferDataModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)RemoveHandler(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.bufferDataModified, updated, original);
				}
				while ((object)current != (object)original);
			}
		}
		public event DvGalsaVel.OnStateVariableModifiedHandler OnStateVariableModified_s3
		{
			add
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.descriptionModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)CombineHandlers(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.descriptionModified, updated, original);
				}
				while ((object)current != (object)original);
			}
			remove
			{
				DvGalsaVel.OnStateVariableModifiedHandler current = this.descriptionModified;
				DvGalsaVel.OnStateVariableModifiedHandler original;
				do
				{
					original = current;
					DvGalsaVel.OnStateVariableModifiedHandler updated = (DvGalsaVel.OnStateVariableModifiedHandler)RemoveHandler(original, value);
					current = System.Threading.Interlocked.CompareExchange<DvGalsaVel.OnStateVariableModifiedHandler>(ref this.descriptionModified, updated, original);
				}
				while ((object)current != (object)original);
			}
		}
		/// <summary>
		/// Values are stored in the underlying service rather than in a field. Setting one goes
		/// through the service, which raises the modified sink and then ImageData's event.
		/// </summary>
		public byte[] ImageData
		{
			get
			{
				return (byte[])this._S.GetStateVariable(global::Module.ab<string>(1402480105u));
			}
			set
			{
				this._S.SetStateVariable(global::Module.ac<string>(112944741u), value);
			}
		}
		public string StatusText
		{
			get
			{
				return (string)this._S.GetStateVariable(global::Module.ab<string>(3344428555u));
			}
			set
			{
				this._S.SetStateVariable(global::Module.ac<string>(1167910103u), value);
			}
		}
		public byte[] ReplyData
		{
			get
			{
				return (byte[])this._S.GetStateVariable(global::Module.ac<string>(2297981313u));
			}
			set
			{
				this._S.SetStateVariable(global::Module.aa<string>(271377357u), value);
			}
		}
		public byte[] ResponseData
		{
			get
			{
				return (byte[])this._S.GetStateVariable(global::Module.aa<string>(3837368471u));
			}
			set
			{
				this._S.SetStateVariable(global::Module.z<string>(995075553u), value);
			}
		}
		public byte[] BufferData
		{
			get
			{
				return (byte[])this._S.GetStateVariable(global::Module.ac<string>(188050589u));
			}
			set
			{
				this._S.SetStateVariable(global::Module.ac<string>(188050589u), value);
			}
		}
		public string Description
		{
			get
			{
				return (string)this._S.GetStateVariable(global::Module.y<string>(2362143897u));
			}
			set
			{
				this._S.SetStateVariable(global::Module.aa<string>(1000353539u), value);
			}
		}
		/// <summary>
		/// Each accessor looks the variable up by name on every call and casts it to
		/// UPnPModeratedStateVariable. This works because BuildUPnPService creates every variable
		/// as a moderated one. If a variable has been removed, the lookup comes back empty and the
		/// access fails.
		/// </summary>
		public Intel.UPNP.UPnPModeratedStateVariable.IAccumulator Accumulator_b2
		{
			get
			{
				return ((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(3108392289u))).Accumulator;
			}
			set
			{
				((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(2978008039u))).Accumulator = value;
			}
		}
		/// <summary>
		/// Reads or writes the moderation period of the variable, which throttles how often its
		/// changes are published.
		/// </summary>
		public double ModerationDuration_b2
		{
			get
			{
				return ReadModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ac<string>(112944741u)));
			}
			set
			{
				WriteModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(2978008039u)), value);
			}
		}
		public Intel.UPNP.UPnPModeratedStateVariable.IAccumulator Accumulator_s4
		{
			get
			{
				return ((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(665973229u))).Accumulator;
			}
			set
			{
				((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(3729778241u))).Accumulator = value;
			}
		}
		public double ModerationDuration_s4
		{
			get
			{
				return ReadModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ac<string>(1167910103u)));
			}
			set
			{
				WriteModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(3344428555u)), value);
			}
		}
		public Intel.UPNP.UPnPModeratedStateVariable.IAccumulator Accumulator_r1
		{
			get
			{
				return ((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(1240386007u))).Accumulator;
			}
			set
			{
				((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(271377357u))).Accumulator = value;
			}
		}
		public double ModerationDuration_r1
		{
			get
			{
				return ReadModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(1240386007u)));
			}
			set
			{
				WriteModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(271377357u)), value);
			}
		}
		public Intel.UPNP.UPnPModeratedStateVariable.IAccumulator Accumulator_r2
		{
			get
			{
				return ((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(995075553u))).Accumulator;
			}
			set
			{
				((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(2933358159u))).Accumulator = value;
			}
		}
		public double ModerationDuration_r2
		{
			get
			{
				return ReadModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(2933358159u)));
			}
			set
			{
				WriteModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(3837368471u)), value);
			}
		}
		public Intel.UPNP.UPnPModeratedStateVariable.IAccumulator Accumulator_b1
		{
			get
			{
				return ((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(3636212687u))).Accumulator;
			}
			set
			{
				((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(3636212687u))).Accumulator = value;
			}
		}
		public double ModerationDuration_b1
		{
			get
			{
				return ReadModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(1729329721u)));
			}
			set
			{
				WriteModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(2224620897u)), value);
			}
		}
		public Intel.UPNP.UPnPModeratedStateVariable.IAccumulator Accumulator_s3
		{
			get
			{
				return ((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(1000353539u))).Accumulator;
			}
			set
			{
				((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.z<string>(1324177877u))).Accumulator = value;
			}
		}
		public double ModerationDuration_s3
		{
			get
			{
				return ReadModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ac<string>(1243015951u)));
			}
			set
			{
				WriteModerationPeriod((Intel.UPNP.UPnPModeratedStateVariable)FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(4166569347u)), value);
			}
		}
		/// <summary>
		/// After this runs, the matching accessor, moderation property and event no longer have a
		/// variable behind them.
		/// </summary>
		public void RemoveStateVariable_b2()
		{
			RemoveStateVariableObject(this._S.GetUPnPService(), FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(1924203179u)));
		}
		public void RemoveStateVariable_s4()
		{
			RemoveStateVariableObject(this._S.GetUPnPService(), FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(3729778241u)));
		}
		public void RemoveStateVariable_r1()
		{
			RemoveStateVariableObject(this._S.GetUPnPService(), FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(271377357u)));
		}
		public void RemoveStateVariable_r2()
		{
			RemoveStateVariableObject(this._S.GetUPnPService(), FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(3837368471u)));
		}
		public void RemoveStateVariable_b1()
		{
			RemoveStateVariableObject(this._S.GetUPnPService(), FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(2224620897u)));
		}
		public void RemoveStateVariable_s3()
		{
			RemoveStateVariableObject(this._S.GetUPnPService(), FindStateVariable(this._S.GetUPnPService(), global::Module.aa<string>(1000353539u)));
		}
		/// <summary>
		/// Removes the action from the published service, so clients can no longer invoke it. The
		/// handler delegates stay in place.
		/// </summary>
		public void RemoveAction_get1()
		{
			RemoveMethodByName(this._S.GetUPnPService(), global::Module.z<string>(3965315011u));
		}
		public void RemoveAction_set1()
		{
			RemoveMethodByName(this._S.GetUPnPService(), global::Module.ab<string>(3755498951u));
		}
		/// <summary>
		/// Returns the endpoint of the client behind the current action call. It is only meaningful
		/// while an action is being handled.
		/// </summary>
		public IPEndPoint GetCaller()
		{
			return QueryCaller(this._S.GetUPnPService());
		}
		public IPEndPoint GetReceiver()
		{
			return QueryReceiver(this._S.GetUPnPService());
		}
		/// <summary>
		/// The service version is kept as text and parsed with double.Parse, which follows the
		/// current culture's number format.
		/// </summary>
		public double VERSION
		{
			get
			{
				return double.Parse(GetVersion(this._S.GetUPnPService()));
			}
		}
		/// <summary>
		/// _S must be built first, because every later step looks variables up in the service it
		/// creates. Each modified sink is attached once here, and the events only forward from
		/// these sinks.
		/// </summary>
		public DvGalsaVel()
		{
			this._S = new DvGalsaVel._DvGalsaVel(this);
			RegisterModifiedSink(FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(1924203179u)), new Intel.UPNP.UPnPStateVariable.ModifiedHandler(this.OnModifiedSink_b2));
			RegisterModifiedSink(FindStateVariable(this._S.GetUPnPService(), global::Module.ac<string>(1167910103u)), new Intel.UPNP.UPnPStateVariable.ModifiedHandler(this.OnModifiedSink_s4));
			RegisterModifiedSink(FindStateVariable(this._S.GetUPnPService(), global::Module.y<string>(1240386007u)), new Intel.UPNP.UPnPStateVariable.ModifiedHandler(this.OnModifiedSink_r1));
			RegisterModifiedSink(FindStateVariable(this._S.GetUPnPService(), global::Module.ac<string>(3352946675u)), new Intel.UPNP.UPnPStateVariable.ModifiedHandler(this.OnModifiedSink_r2));
			RegisterModifiedSink(FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(2224620897u)), new Intel.UPNP.UPnPStateVariable.ModifiedHandler(this.OnModifiedSink_b1));
			RegisterModifiedSink(FindStateVariable(this._S.GetUPnPService(), global::Module.ab<string>(4166569347u)), new Intel.UPNP.UPnPStateVariable.ModifiedHandler(this.OnModifiedSink_s3));
			// The default sinks are QueryData and UpdateData, which always throw. Calls succeed
			// only if External_get1 or External_set1 is assigned.
			this._S.Sink_get1 = new DvGalsaVel.Delegate_get1(this.QueryData);
			this._S.Sink_set1 = new DvGalsaVel.Delegate_set1(this.UpdateData);
		}
		/// <summary>
		/// Runs the parameterless constructor first, then overrides the service id that
		/// BuildUPnPService assigned.
		/// </summary>
		public DvGalsaVel(string ID) : this()
		{
			AssignServiceId(this._S.GetUPnPService(), ID);
		}
		public UPnPService GetUPnPService()
		{
			return this._S.GetUPnPService();
		}
		/// <summary>
		/// Drops sender and NewValue and passes only this wrapper, so subscribers must read the new
		/// value back through the property.
		/// </summary>
		private void OnModifiedSink_b2(UPnPStateVariable sender, object NewValue)
		{
			if (this.imageDataModified != null)
			{
				this.imageDataModified(this);
			}
		}
		private void OnModifiedSink_s4(UPnPStateVariable sender, object NewValue)
		{
			if (this.statusTextModified != null)
			{
				this.statusTextModified(this);
			}
		}
		private void OnModifiedSink_r1(UPnPStateVariable sender, object NewValue)
		{
			if (this.replyDataModified != null)
			{
				this.replyDataModified(this);
			}
		}
		private void OnModifiedSink_r2(UPnPStateVariable sender, object NewValue)
		{
			if (this.responseDataModified != null)
			{
				this.responseDataModified(this);
			}
		}
		private void OnModifiedSink_b1(UPnPStateVariable sender, object NewValue)
		{
			if (this.bufferDataModified != null)
			{
				this.bufferDataModified(this);
			}
		}
		private void OnModifiedSink_s3(UPnPStateVariable sender, object NewValue)
		{
			if (this.descriptionModified != null)
			{
				this.descriptionModified(this);
			}
		}
		/// <summary>
		/// Default query handler. It always rejects the call with UPnP error code 800, which the
		/// library returns to the client as a fault.
		/// </summary>
		public void QueryData(string str3, string str4, out byte[] byte2, out byte[] res2)
		{
			throw CreateException(800, global::Module.aa<string>(1571550129u));
		}
		/// <summary>
		/// Default update handler. Like QueryData, it always rejects the call with code 800.
		/// </summary>
		public void UpdateData(byte[] byte1, out byte[] res1)
		{
			throw CreateException(800, global::Module.ac<string>(4257700341u));
		}

		public delegate void OnStateVariableModifiedHandler(DvGalsaVel sender);

		internal static string GetVersion(UPnPService service)
		{
			return service.Version;
		}

		internal static Delegate CombineHandlers(Delegate first, Delegate second)
		{
			return Delegate.Combine(first, second);
		}

		internal static Delegate RemoveHandler(Delegate source, Delegate handler)
		{
			return Delegate.Remove(source, handler);
		}

		internal static UPnPStateVariable FindStateVariable(UPnPService service, string name)
		{
			return service.GetStateVariableObject(name);
		}

		internal static double ReadModerationPeriod(UPnPModeratedStateVariable variable)
		{
			return variable.ModerationPeriod;
		}

		internal static void WriteModerationPeriod(UPnPModeratedStateVariable variable, double period)
		{
			variable.ModerationPeriod = period;
		}

		internal static void RemoveStateVariableObject(UPnPService service, UPnPStateVariable variable)
		{
			service.RemoveStateVariable(variable);
		}

		internal static void RemoveMethodByName(UPnPService service, string name)
		{
			service.RemoveMethod(name);
		}

		internal static IPEndPoint QueryCaller(UPnPService service)
		{
			return service.GetCaller();
		}

		internal static IPEndPoint QueryReceiver(UPnPService service)
		{
			return service.GetReceiver();
		}

		internal static void RegisterModifiedSink(UPnPStateVariable variable, UPnPStateVariable.ModifiedHandler handler)
		{
			variable.OnModified += handler;
		}

		internal static void AssignServiceId(UPnPService service, string id)
		{
			service.ServiceID = id;
		}

		internal static UPnPCustomException CreateException(int code, string message)
		{
			return new UPnPCustomException(code, message);
		}

		/// <summary>
		/// Owns the UPnPService and is passed as its instance object, so actions invoked on the
		/// service dispatch through get1 and set1 here.
		/// </summary>
		private class _DvGalsaVel
		{
			private DvGalsaVel Outer;

			private UPnPService S;

			public DvGalsaVel.Delegate_get1 Sink_get1;
			public DvGalsaVel.Delegate_set1 Sink_set1;

			/// <summary>
			/// The service is built in the constructor, so GetUPnPService never returns null once
			/// the object exists.
			/// </summary>
			internal _DvGalsaVel(DvGalsaVel n)
			{
				this.Outer = n;
				this.S = this.BuildUPnPService();
			}

			public UPnPService GetUPnPService()
            {
				return this.S;
            }

			public void SetStateVariable(string VarName, object VarValue)
			{
				WriteStateVariable(this.S, VarName, VarValue);
			}

			public object GetStateVariable(string VarName)
			{
				return ReadStateVariable(this.S, VarName);
			}

			/// <summary>
			/// Declares six variables, all moderated and created with sendEvent set to false. Each
			/// one is associated with an action argument before the service exists.
			/// </summary>
			protected UPnPService BuildUPnPService()
			{
				UPnPStateVariable[] stateVariables = new UPnPStateVariable[6];
				stateVariables[0] = CreateModeratedVariable(global::Module.ac<string>(112944741u), GetTypeOf(typeof(byte[]).TypeHandle), false);
				AddVariableAssociation(stateVariables[0], global::Module.z<string>(3965315011u), global::Module.y<string>(145534212u));
				stateVariables[1] = CreateModeratedVariable(global::Module.y<string>(3729778241u), GetTypeOf(typeof(string).TypeHandle), false);
				AddVariableAssociation(stateVariables[1], global::Module.z<string>(3965315011u), global::Module.aa<string>(3679588879u));
				stateVariables[2] = CreateModeratedVariable(global::Module.y<string>(1240386007u), GetTypeOf(typeof(byte[]).TypeHandle), false);
				AddVariableAssociation(stateVariables[2], global::Module.z<string>(1653280201u), global::Module.ab<string>(4053165817u));
				stateVariables[3] = CreateModeratedVariable(global::Module.z<string>(995075553u), GetTypeOf(typeof(byte[]).TypeHandle), false);
				AddVariableAssociation(stateVariables[3], global::Module.ac<string>(2373087161u), global::Module.aa<string>(2063856923u));
				stateVariables[4] = CreateModeratedVariable(global::Module.aa<string>(1729329721u), GetTypeOf(typeof(byte[]).TypeHandle), false);
				AddVariableAssociation(stateVariables[4], global::Module.z<string>(1653280201u), global::Module.ab<string>(3642095421u));
				stateVariables[5] = CreateModeratedVariable(global::Module.aa<string>(1000353539u), GetTypeOf(typeof(string).TypeHandle), false);
				AddVariableAssociation(stateVariables[5], global::Module.z<string>(3965315011u), global::Module.aa<string>(3157321196u));
				// Version 1.0 here is the value the VERSION property later parses back.
				UPnPService uPnPService = CreateService(1.0, global::Module.ab<string>(1551313538u), DvGalsaVel.URN, true, this);
				// Variables are added before the methods, so the argument associations set above
				// are in place when the actions are registered.
				for (int i = 0; i < stateVariables.Length; i++)
				{
					AddStateVariableTo(uPnPService, stateVariables[i]);
				}
				AddMethodTo(uPnPService, global::Module.aa<string>(3187282085u));
				AddMethodTo(uPnPService, global::Module.aa<string>(2458305903u));
				return uPnPService;
			}

			/// <summary>
			/// The external handler wins whenever it is non-null. Otherwise the call falls through
			/// to Sink_get1, which is the throwing QueryData unless it has been replaced.
			/// </summary>
			public void get1(string str3, string str4, out byte[] byte2, out byte[] res2)
            {
				if (this.Outer.External_get1 != null)
				{
					this.Outer.External_get1(str3, str4, out byte2, out res2);
					return;
				}
				this.Sink_get1(str3, str4, out byte2, out res2);
			}

			/// <summary>
			/// This has the same precedence as get1: External_set1 first, then Sink_set1.
			/// </summary>
			public void set1(byte[] byte1, out byte[] res1)
            {
				if (this.Outer.External_set1 != null)
				{
					this.Outer.External_set1(byte1, out res1);
					return;
				}
				this.Sink_set1(byte1, out res1);
			}

			internal static void WriteStateVariable(UPnPService service, string name, object value)
			{
				service.SetStateVariable(name, value);
			}

			internal static object ReadStateVariable(UPnPService service, string name)
			{
				return service.GetStateVariable(name);
			}

			internal static Type GetTypeOf(RuntimeTypeHandle handle)
			{
				return Type.GetTypeFromHandle(handle);
			}

			internal static UPnPModeratedStateVariable CreateModeratedVariable(string name, Type type, bool sendEvent)
			{
				return new UPnPModeratedStateVariable(name, type, sendEvent);
			}

			internal static void AddVariableAssociation(UPnPStateVariable variable, string actionName, string argumentName)
			{
				variable.AddAssociation(actionName, argumentName);
			}

			internal static UPnPService CreateService(double version, string serviceId, string serviceType, bool isStandard, object instance)
			{
				return new UPnPService(version, serviceId, serviceType, isStandard, instance);
			}

			internal static void AddStateVariableTo(UPnPService service, UPnPStateVariable variable)
			{
				service.AddStateVariable(variable);
			}

			internal static void AddMethodTo(UPnPService service, string methodName)
			{
				service.AddMethod(methodName);
			}
		}
	}
}
