/*
 * Process-wide publish/subscribe hub built on one static Rx Subject. Send pushes any object to
 * current subscribers only, and AsObservable<T> filters the stream down to messages of type T.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace AmpMonitor.Infrastructure
{
	public class DeviceMessageBus
	{
		static readonly Subject<object> MessageSubject = new Subject<object>();

		public static void Send<T>(T message)
		{ 		
			MessageSubject.OnNext(message);
		}

		public static IObservable<T> AsObservable<T>()
		{
			return MessageSubject.Where(m => m is T).Select(m => (T)m);
		}

	}
}
