/*
 * Disposable license object whose only member is an integer Version.
 */
using System;

namespace Galvoza.Core.Validate {
    public interface INetMediaLicense : IDisposable {

        int Version { get; }
    }
}
