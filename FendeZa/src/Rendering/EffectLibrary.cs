/*
 * Holds a compiled scene composite effect, loaded on demand from the first existing file of two
 * paths under the application's base directory. Load does nothing once the effect exists. If no
 * file is found, or reading or building the effect throws, the effect stays null and IsAvailable
 * is false, so callers can check before using SceneComposite. Dispose releases it and clears the
 * field, after which Load would read it again.
 */
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.Rendering;

public sealed class EffectLibrary : IDisposable
{
    private readonly GraphicsDevice _device;
    private Effect? _sceneComposite;

    public EffectLibrary(GraphicsDevice device)
    {
        _device = device;
    }

    public bool IsAvailable => _sceneComposite is not null;
    public Effect? SceneComposite => _sceneComposite;

    public void Load()
    {
        if (_sceneComposite is not null)
        {
            return;
        }

        try
        {
            string[] candidates =
            [
                Path.Combine(AppContext.BaseDirectory, "Content", "Shaders", "SceneComposite.xnb"),
                Path.Combine(AppContext.BaseDirectory, "Content", "bin", "Windows", "Content", "Shaders", "SceneComposite.xnb")
            ];
            string? path = candidates.FirstOrDefault(File.Exists);
            if (path is null)
            {
                return;
            }

            using FileStream fs = File.OpenRead(path);
            using var ms = new MemoryStream();
            // The file is copied into memory because the Effect constructor takes the compiled
            // bytecode as a byte array.
            fs.CopyTo(ms);
            _sceneComposite = new Effect(_device, ms.ToArray());
        }
        catch
        {
            _sceneComposite?.Dispose();
            _sceneComposite = null;
        }
    }

    public void Dispose()
    {
        _sceneComposite?.Dispose();
        _sceneComposite = null;
    }
}
