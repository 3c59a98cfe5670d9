/*
 * Forwards a method call over a pooled TCP socket and returns the remote result's value.
 * _InvokeMethod packs the method name, serialized service, declaring and parameter types,
 * arguments and session ID into a message and times the call. _Dispatch adds session, machine and
 * token data, sends the message through a socket taken from the shared pool, and rethrows any
 * error the result carries. Host and port come from Url, parsed by Reconnect on the first
 * dispatch, and are kept for later calls. A user token returned by the server is stored and
 * attached to every later message from the same instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Data;
using ZENSANIA.Services;
using ZENSANIA.Sockets;
using ZENSANIA.Sockets.Messages;
using ZENSANIA.Security;
using ZENSANIA.Security.Cryptography;
using ZENSANIA.Sessions;
using ZENSANIA.Loggers;
using System.ServiceModel;
using SocketPooling;
using ArgumentFormatting;

namespace ZENSANIA.Distributed
{
	public class SocketBridger : IServiceBridger
	{
		private Token FUserToken = null;
		private string FUserTokenCode = string.Empty;
		
		private string FAddress = string.Empty;
		private int FPort;
		/// <summary>
		/// Generated once per instance; _Dispatch replaces the message's copy with the application
		/// session's ID when one exists.
		/// </summary>
		private Guid FSessionID = Guid.NewGuid();
		private string FUrl;
		private int FTimeout;
		private bool FEnableLogging;
		
    	public SocketBridger()
    	{
	    	
    	}
    	
		public object InvokeMethod(MethodBase method, object[] args)
		{
			return InvokeMethod(method.DeclaringType, method, args);
		}
		
		public object InvokeMethod(Type serviceType, MethodBase method, object[] args)
		{
			return _InvokeMethod(serviceType, method, args);
		}
		
		public string Url
		{
			get { return FUrl; }
			set {  FUrl = value; }
		}
		
		public int Timeout
		{
			get { return FTimeout; }
			set {  FTimeout = value; }
		}
		
		public bool EnableLogging
		{
			get { return FEnableLogging; }
			set {  FEnableLogging = value; }
		}
		
		private object _InvokeMethod(Type serviceType, MethodBase method, object[] args)
		{
			Message2 Message = new Message2();
			string argsLog = string.Empty;
			
			if (EnableLogging)
			{
				argsLog = MethodArgumentFormatter.FormatMethodCall(method, args);
			}

			if (EnableLogging)
			{
				string message = string.Format(Strings.EMBED_SERVICE_TRACE_INVOKING_TOKEN, serviceType.FullName, argsLog, Message.InvokeID);
				Logger.Write(Strings.LOG_INFO, message);
			}
			
			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			Message.ServiceType = serviceType.GetBytes();

			Message.Method = method.Name;
			Message.DeclaringType = method.DeclaringType.GetBytes();
			ParameterInfo[] parameters = method.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				ParameterInfo parameter = parameters[i];
				Message.Parameters.Add(parameter.ParameterType.GetBytes());
			}
			
			Message.Args = args;
			Message.SessionID = SessionID;
			ResultValue Result = null;
			
			try
			{
				// If _Dispatch throws, the finally block still logs the elapsed time and the
				// exception propagates, so Result.Value below is reached only after a successful
				// dispatch.
				Result = _Dispatch(Message);
			}
			finally
			{
				sw.Stop();
				if (EnableLogging)
				{
					string message = string.Format(Strings.EMBED_SERVICE_TRACE_INVOKED_TOKEN2, serviceType.FullName, argsLog, Message.InvokeID, sw.ElapsedMilliseconds);
					Logger.Write(Strings.LOG_INFO, message);
				}
			}
			return Result.Value;
		}
		
		private ResultValue _Dispatch(Message2 Message)
		{
			SocketTcp Socket;

			if (ZENSANIA.Application.Instance != null)
			{
				ISession sessionObject = ZENSANIA.Application.Instance.Session;
				if (sessionObject != null)
				{
					Message.SessionID = sessionObject.ID;
					Message.DataSet = sessionObject.DataSet;
				}
			}

			Message.Mac = Environment.GetMacAddress();
			Message.IPAddress = Environment.GetIPAddress();
			
			if (FUserToken != null)
				Message.UserToken = FUserTokenCode;

			// Parsing runs only while no target has been set; once Reconnect has filled FAddress
			// and FPort, later changes to Url do not change where messages go.
			if (string.IsNullOrEmpty(FAddress) && FPort == 0)
				Reconnect(Url);
			
			Socket = SocketPool.GetInstance().AcquireSocket(FAddress, FPort);

			if (Timeout > 0)
			{
				Socket.Timeout = Timeout;
			}
			
			if (Socket.IsClosed)
			{
				try
				{
					Socket.Connect();
				}
				catch (Exception E)
				{
					Logger.Error(E);
					// The socket goes back to the pool before the exception is thrown, so a failed
					// connect does not keep it checked out.
					SocketPool.GetInstance().Release(Socket);
					throw new ConnectException(Strings.AppServiceUnobtainable);
				}
			}

			ResultValue2 Result = null;
			try
			{
				Result = Socket.Invoke(Message) as ResultValue2;
			}
			finally
			{
				// Released even when Invoke throws, so each acquire above is matched by exactly
				// one release.
				SocketPool.GetInstance().Release(Socket);
			}

			// A server-side error carried in the result is rethrown here, after the socket has
			// already been returned to the pool.
			if (Result.Error != null)
				throw Result.Error;

			if (Result.UserToken != null)
			{
				FUserToken = Result.UserToken;
				string securityCode = RSA.Decrypt(FUserToken.SecurityCode, FUserToken.PublicKey);
				FUserTokenCode = RSA.Encrypt(securityCode, FUserToken.PublicKey);
			}
			
			return Result;
		}
		
		public void Dispose()
		{
		}
		
		public Guid SessionID
		{
			get { return FSessionID; }
		}
		
		
		private void Reconnect(string AUrl)
		{
			string url, queryBase;
			int index;
			
			url = AUrl.ToLower();
			
			if (url.EndsWith("/"))
				url = url.Substring(0, url.Length - 1);
			
			if (!url.StartsWith("efir://"))
				throw new Exception(Strings.ServiceNotRecognized);
			
			index = "efir://".Length;
			queryBase = url.Substring(index, url.Length - index);

			// The text after the scheme must contain ":" somewhere after its first character: a
			// host, then its port.
			if (queryBase.IndexOf(":") <= 0)
				throw new Exception(Strings.ServiceEmptyAddress);
			
			// The address is the text before the first colon.
			FAddress = queryBase.Split(':')[0];
			
			// The port is read from the text between the first and second colon, cut at the first
			// slash; a non-numeric value raises an exception.
			if (int.TryParse(queryBase.Split(':')[1].Split('/')[0], out index))
				FPort = index;
			else
				throw new Exception(Strings.ServiceInvalidPort);
		}

		public override int GetHashCode()
		{
			// The hash depends only on Url, so bridgers with the same Url hash alike whatever
			// their session or token.
			return this.Url.GetHashCode();
		}
	}
}
