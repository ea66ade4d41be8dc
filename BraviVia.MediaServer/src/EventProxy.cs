using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using BraviVia.QUASL;

namespace BraviVia.MediaServer {

	// Proxy class that we use to subscribe to the WorkflowStateChanged events from the .Net Remoting layer
	// Note: It is important that OneWayAttribute is set on the WorkflowStateChanged method so that
	// it is fired asynchronously. If the attribute is not used, this would cause a deadlock situation
	// when the Stop() method is executed from a local event handler.
	public class WorkflowStateChangedEventWrapper : MarshalByRefObject {
		private WorkflowStateChangedEH m_Subscribers;

		public event WorkflowStateChangedEH LocalWorkflowStateChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_Subscribers = m_Subscribers + value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_Subscribers = m_Subscribers - value; }
		}

		public WorkflowStateChangedEventWrapper(Object EventSource, WorkflowStateChangedEH Handler) {
			if (EventSource is IPWorkflow && Handler!=null) {
				m_Source = (IPWorkflow)EventSource;
				m_Source.WorkflowStateChanged += new WorkflowStateChangedEH(WorkflowStateChanged);
				m_Subscribers = m_Subscribers + Handler;
			}
		}

		~WorkflowStateChangedEventWrapper() {
			try {
				if (m_Source != null) {
					m_Source.WorkflowStateChanged -= new WorkflowStateChangedEH(WorkflowStateChanged);
				}
			}
			catch (Exception) {}
		}

		[OneWay()]
		public void WorkflowStateChanged(WorkflowStates newState) {
			if (m_Subscribers != null)
				m_Subscribers(newState);
		}

		public override object InitializeLifetimeService() {
			return null;
		}

		private IPWorkflow m_Source = null;
	}


	// Proxy class that we use to subscribe to the SettingsChanged events from the .Net Remoting layer
	// Note: It is important that OneWayAttribute is set on the SettingsChanged method so that
	// it is fired asynchronously. If the attribute is not used, this would cause a deadlock situation
	// when the Stop() method is executed from a local event handler.
	public class SettingsChangedEventWrapper : MarshalByRefObject {
		private SettingsChangedEH m_Subscribers;

		public event SettingsChangedEH LocalSettingsChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_Subscribers = m_Subscribers + value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_Subscribers = m_Subscribers - value; }
		}

		public SettingsChangedEventWrapper(Object EventSource, SettingsChangedEH Handler) {
			if (EventSource is IPSettingsChanged && Handler!=null) {
				m_Source = (IPSettingsChanged)EventSource;
				m_Source.SettingsChanged += new SettingsChangedEH(SettingsChanged);
				m_Subscribers = m_Subscribers + Handler;
			}
		}

		~SettingsChangedEventWrapper() {
			try {
				if (m_Source != null) {
					m_Source.SettingsChanged -= new SettingsChangedEH(SettingsChanged);
				}
			}
			catch (System.Net.Sockets.SocketException) {}
		}

		[OneWay()]
		public void SettingsChanged(Object sender) {
			if (m_Subscribers != null)
				m_Subscribers(sender);
		}

		public override object InitializeLifetimeService() {
			return null;
		}

		private IPSettingsChanged m_Source = null;
	}

} // namespace BraviVia.MediaServer
