/*
 * Single-method contract: Run takes a float and a reverse flag, and returns a bool.
 */
namespace Celeste.Mod.SantasGifts25.Entities.Biu;

public interface IRunnableWrapper {
    public bool Run(float p, bool reverse);
}
