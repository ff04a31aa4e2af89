/*
 * Wraps a Windows named pipe as a line-based text channel. A pipe is either the server, which
 * creates the pipe with CreateNamedPipe, or the client, which opens the existing pipe with
 * CreateFile. open must run before send, recv or wait_for_conn, and it wraps the handle in a
 * StreamReader and a StreamWriter. create_pair builds and opens both ends of one pipe inside the
 * same process.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace util
{
	internal class pipe : IDisposable
	{
		protected SafeFileHandle _hPipe;

		protected TextReader _textReader;
		protected TextWriter _textWriter;

		protected bool _disposed;

		protected string _name;
		protected pipe_type _type;
		protected blocking_mode_t _blockingMode;
		protected uint _inputBufferSize;
		protected uint _outputBufferSize;


		/// <summary>
		/// Shared by all pairs and bumped by create_pair, so each pair gets its own name suffix:
		/// "x_0", then "x_1".
		/// </summary>
		protected static  int _count = 0;


		public string name
		{
			get { return _name;}
		}

		public SafeFileHandle handle
		{
			get { return _hPipe;}
		}

		public pipe_type type
		{
			get { return _type; }
		}

		public blocking_mode_t blocking_mode { get => _blockingMode; }
		public uint in_buf_size { get => _inputBufferSize; }
		public uint out_buf_size { get => _outputBufferSize; }

		public static (pipe server, pipe client) create_pair(string name, uint inputBufferSize, uint outputBufferSize)
		{
			pipe pipeSrv = new pipe(string.Format("{0}_{1}", name, _count), pipe_type.Server, blocking_mode_t.Blocking, inputBufferSize, outputBufferSize);
			pipe pipeCln = new pipe(string.Format("{0}_{1}", name, _count), pipe_type.Client, blocking_mode_t.Blocking, inputBufferSize, outputBufferSize);
			_count++;
            // The server goes first because the client's OPEN_EXISTING open fails unless the
            // server side already exists.
            pipeSrv.open();
            pipeCln.open();
            return (pipeSrv, pipeCln);
		}

		public pipe(string name, pipe_type type, blocking_mode_t blockingMode, uint inputBufferSize, uint outputBufferSize)
		{
			_hPipe = null;

			_disposed = false;
			_name = name;
			_type = type;
			_blockingMode = blockingMode;
			_inputBufferSize = inputBufferSize;
			_outputBufferSize = outputBufferSize;
		}

		public void open() { 
			if(_type == pipe_type.Server)
			{ 
				create_server();
			}
			else
			{
				create_client();
			}

            // The reader and the writer each get their own FileStream over the same duplex handle.
            _textReader = new StreamReader(new FileStream(this._hPipe, FileAccess.Read));
            _textWriter = new StreamWriter(new FileStream(this._hPipe, FileAccess.Write));
        }

		public void send(string message)
		{
			if (_hPipe == null)
			{
				throw new InvalidOperationException("Pipe is not open.");
			}

			// Messages are one per line, so text containing a newline arrives as several recv
			// results; Flush pushes the line out of the writer's buffer at once.
			this._textWriter.WriteLine(message);
			this._textWriter.Flush();
		}

		public string recv()
		{
			if (_hPipe == null)
			{
				throw new InvalidOperationException("Pipe is not open.");
			}

			// Waits for a full line and returns null at end of stream.
			return this._textReader.ReadLine();
        }

		public void wait_for_conn()
		{
            if (_type != pipe_type.Server)
            {
                throw new InvalidOperationException("wait_for_conn() is not a valid call for a non Server pipe.");
            }

            // The return value is not checked, so this call neither throws nor reports whether a
            // connection was made.
            winapi.ConnectNamedPipe(this._hPipe, IntPtr.Zero);
        }

        // Public method to release resources
        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// This method disposes the underlying _hPipe
		private void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				// Dispose managed resources
				if (_textReader != null)
				{
					_textReader.Dispose();
				}

				if (_textWriter != null)
				{
					_textWriter.Dispose();
				}

				_hPipe?.Dispose();
				// Nulling the handle makes later send and recv calls throw
				// InvalidOperationException.
				_hPipe = null;
            }
			_disposed = true;
		}

		// Destructor to ensure resources are released if not already done
		~pipe()
		{
			// Only marks the object disposed; the SafeFileHandle is released by its own
			// finalization.
			Dispose(false);
		}

		protected void create_server()
		{
			// From https://learn.microsoft.com/en-us/windows/win32/api/namedpipeapi/nf-namedpipeapi-createnamedpipea 
			uint dwOpenMode = 0;
			if (_blockingMode == blocking_mode_t.Blocking) 
			{
                dwOpenMode |= winapi.PIPE_WAIT;
            }
			else
            {
                dwOpenMode |= winapi.PIPE_NOWAIT;
            }
			// Only one instance of this name is allowed, so a second server with the same name
			// fails to create and throws.
			const int one_instances = 1;

			// CreateNamedPipe takes the output size before the input size, and the blocking flag
			// goes in the pipe-mode argument.
			_hPipe = winapi.CreateNamedPipe(@"\\.\pipe\lum_sdk_" + name,
			 winapi.PIPE_DUPLEX,
			 dwOpenMode,
			 one_instances,
			 _outputBufferSize, // Output buffer size
			 _inputBufferSize, // Input buffer size
			 winapi.NMPWAIT_USE_DEFAULT_WAIT,     // Default timeout
			 IntPtr.Zero);        // Security attributes

			if (_hPipe.IsInvalid)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		protected void create_client()
		{
			_hPipe = winapi.CreateFile(@"\\.\pipe\lum_sdk_" + name,
			 winapi.GENERIC_READ | winapi.GENERIC_WRITE,
			 0,
			 IntPtr.Zero,
			 winapi.OPEN_EXISTING,
			 0,
			 IntPtr.Zero);

			if (_hPipe.IsInvalid)
			{
			    throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
	}
}
