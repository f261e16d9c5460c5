/*
 * Contract for storing sprites and finding or removing them by integer id.
 */
namespace Sprites
{
    public interface ISpriteManager
    {
        Sprite GetSprite(int sid);
        void AddSprite(Sprite sprite);
        void RemoveSprite(Sprite sprite);
        void RemoveSprite(int sid);
        void Clear();
    }
}
