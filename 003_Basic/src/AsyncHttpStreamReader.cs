/*
 * Sends an HTTP request and collects the whole response body as text through the Begin/End
 * asynchronous pattern. BeginRequest writes the request body, takes a 4096-byte pooled buffer and
 * asks for the response. ProcessResponse picks the text encoding and starts reading. ReadNext and
 * HandleRead decode each chunk into the shared AsyncReadState until a read returns zero bytes.
 * Complete then signals the wait handle and calls the callback, and errors on the asynchronous
 * paths are stored in the state rather than thrown. EndRequest waits for that signal, releases the
 * buffer, stream, response and request, and then either throws the stored error or returns the
 * text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;

/// <summary>
/// Асинхронное выполнение HTTP-запроса с чтением ответа в виде текста.
/// </summary>
public class AsyncHttpStreamReader
{
    /// <summary>
    /// Менеджер памяти для буферов чтения ответа.
    /// </summary>
    private readonly IBytesMemoryManager _memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);

    /// <summary>
    /// Начать выполнение HTTP-запроса.
    /// </summary>
    /// <param name="request">HTTP-запрос.</param>
    /// <param name="command">HTTP-команда с телом запроса.</param>
    /// <param name="callback">Обработчик завершения.</param>
    /// <param name="userState">Пользовательское состояние.</param>
    /// <returns>Состояние асинхронной операции.</returns>
    public IAsyncResult BeginRequest(WebRequest request, WebRequestData command, AsyncCallback callback, object userState)
    {
        // The body is written synchronously before the response is requested, and a null command
        // writes nothing.
        CgiWebClient.SetRequestBody(request, command);
        // The same object is the IAsyncResult returned to the caller and the state passed to every
        // callback, so all steps share one buffer, decoder and text builder.
        var state = new AsyncReadState
        {
            request = request,
            buffer = _memoryManager.CreateReferencedBytes(4096),
            callback = callback,
            userState = userState
        };
        // If starting the request throws, the pooled buffer is returned here, because the caller
        // never receives the state to pass to EndRequest.
        try
        {
            IAsyncResult result = request.BeginGetResponse(OnResponse, state);
            // A response that is already available is processed on this thread, and OnResponse
            // skips such results so each response is handled once.
            if (result.CompletedSynchronously)
            {
                ProcessResponse(result, state);
            }
        }
        catch
        {
            ((IDisposable)state.buffer).Dispose();
            throw;
        }

        return state;
    }

    /// <summary>
    /// Завершить выполнение HTTP-запроса.
    /// </summary>
    /// <param name="asyncResult">Состояние асинхронной операции.</param>
    /// <returns>Текст ответа.</returns>
    public string EndRequest(IAsyncResult asyncResult)
    {
        // Only a state returned by BeginRequest can be passed here, because any other IAsyncResult
        // fails this cast.
        var state = (AsyncReadState)asyncResult;
        // Blocks until Complete has set IsCompleted, whether reading ended normally or with a
        // stored exception.
        state.AsyncWaitHandle.WaitOne();
        state.AsyncWaitHandle.Close();
        ((IDisposable)state.buffer).Dispose();
        // The stream and response stay null when the failure happened before ProcessResponse
        // assigned them.
        if (state.responseStream != null)
        {
            state.responseStream.Close();
        }

        if (state.response != null)
        {
            state.response.Close();
        }

        state.request.Abort();
        // A stored failure is wrapped, so the caller gets an AggregateException whose inner
        // exception is the original one.
        if (state.exception != null)
        {
            throw new AggregateException(state.exception);
        }

        return state.responseText.ToString();
    }

    private void ProcessResponse(IAsyncResult result, AsyncReadState state)
    {
        WebRequest request = state.request;
        state.response = (HttpWebResponse)request.EndGetResponse(result);
        Stream stream = state.response.GetResponseStream();
        state.responseStream = stream;
        Encoding encoding = Encoding.UTF8;
        // A character set name that GetEncoding rejects is logged, and UTF-8 is kept.
        if (!string.IsNullOrEmpty(state.response.CharacterSet))
        {
            try
            {
                encoding = Encoding.GetEncoding(state.response.CharacterSet);
            }
            catch (ArgumentException exception)
            {
                LogFacade.LogExceptionMessage(exception, "Не удалось определить кодировку HTTP-ответа", "{21B1076D-ADA7-43A1-90ED-3B5E355C63F4}");
            }
        }

        state.encoding = encoding;
        state.decoder = encoding.GetDecoder();
        // Reading starts only after the encoding and decoder are set, because HandleRead uses
        // both.
        ReadNext(state);
    }

    private void OnResponse(IAsyncResult result)
    {
        if (result.CompletedSynchronously)
        {
            return;
        }

        // An exception here is stored and Complete is called, so a waiting EndRequest wakes up and
        // throws it.
        var state = (AsyncReadState)result.AsyncState;
        try
        {
            ProcessResponse(result, state);
        }
        catch (Exception exception)
        {
            state.exception = exception;
            Complete(state);
        }
    }

    private void ReadNext(AsyncReadState state)
    {
        try
        {
            IReferencedBytes buffer;
            IAsyncResult result;
            // Reads that finish synchronously are handled in this loop rather than in OnRead, so a
            // long run of them does not nest calls. The loop stops when HandleRead reports the end
            // of the stream, or when a read goes asynchronous and OnRead takes over.
            do
            {
                buffer = state.buffer;
                result = state.responseStream.BeginRead(buffer.Buffer, buffer.Offset, buffer.Length, OnRead, state);
                if (!result.CompletedSynchronously)
                {
                    return;
                }
            }
            while (!HandleRead(result, state));
        }
        catch (Exception exception)
        {
            state.exception = exception;
            Complete(state);
        }
    }

    private bool HandleRead(IAsyncResult result, AsyncReadState state)
    {
        int bytesRead = state.responseStream.EndRead(result);
        // A zero-byte read marks the end of the body. For example, reads of 4096, 4096 and 1000
        // bytes append three chunks, and a fourth read of 0 completes the state.
        if (bytesRead > 0)
        {
            IReferencedBytes buffer = state.buffer;
            // Chunks go through one decoder, so a multi-byte character split across two
            // 4096-byte reads is decoded correctly.
            char[] chars = new char[state.encoding.GetMaxCharCount(bytesRead)];
            int charCount = state.decoder.GetChars(buffer.Buffer, buffer.Offset, bytesRead, chars, 0);
            state.responseText.Append(chars, 0, charCount);
            return false;
        }

        Complete(state);
        return true;
    }

    private void OnRead(IAsyncResult result)
    {
        // Synchronous completions were already handled by the loop in ReadNext.
        if (result.CompletedSynchronously)
        {
            return;
        }

        var state = (AsyncReadState)result.AsyncState;
        try
        {
            if (!HandleRead(result, state))
            {
                ReadNext(state);
            }
        }
        catch (Exception exception)
        {
            state.exception = exception;
            Complete(state);
        }
    }

    private void Complete(AsyncReadState state)
    {
        // IsCompleted is set before the callback runs, so a callback that calls EndRequest does
        // not block on the wait handle.
        state.IsCompleted = true;
        if (state.callback != null)
        {
            state.callback(state);
        }
    }

    /// <summary>
    /// Состояние асинхронного чтения HTTP-ответа.
    /// </summary>
    private class AsyncReadState : IAsyncResult
    {
        public IReferencedBytes buffer;
        public WebRequest request;
        public HttpWebResponse response;
        public Stream responseStream;
        public Encoding encoding;
        public Decoder decoder;
        public Exception exception;
        public AsyncCallback callback;
        public object userState;

        private bool _isCompleted;
        /// <summary>
        /// Setting true also signals the manual-reset event, which stays signalled for any number
        /// of waiters.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return this._isCompleted;
            }
            set
            {
                this._isCompleted = value;
                if (value)
                {
                    this._waitHandle.Set();
                }
            }
        }
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return this._waitHandle;
            }
        }
        public object AsyncState
        {
            get
            {
                return this.userState;
            }
        }
        /// <summary>
        /// The value is false even when every step ran synchronously, so it never tells the caller
        /// that the result was ready before BeginRequest returned.
        /// </summary>
        public bool CompletedSynchronously
        {
            get
            {
                return false;
            }
        }

        public readonly StringBuilder responseText = new StringBuilder();
        /// <summary>
        /// Событие завершения чтения ответа.
        /// </summary>
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
    }
}
