/*
 * Exception for rendering failures that carries only a message.
 */
using System;

namespace Obberio.Rendering {
    public class RendererException : Exception {
        public RendererException(string unhandledExceptionMessage) : base(unhandledExceptionMessage) {
        }
    }
}
