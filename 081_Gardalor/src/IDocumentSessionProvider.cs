/*
 * Declares a disposable provider whose OpenSession hands out an IDocumentSession.
 */
using System;

using Gardalor;

internal interface IDocumentSessionProvider : IDisposable {
  IDocumentSession OpenSession();
}
