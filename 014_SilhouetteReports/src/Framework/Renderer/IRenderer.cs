/*
 * Disposable renderer that draws reports from named templates.
 */
using System;

namespace Silhouette.Reports.Framework.Renderer
{
    public interface IRenderer : IDisposable
    {
        void Render(params string[] templateNames);
    }
}
