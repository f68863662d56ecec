/*
 * Asset type, creatable from the editor's asset menu, holding one article's title, text, image and
 * video clip; the inspector edits the text in a five-line box.
 */
namespace IslandDefence
{
    [UnityEngine.CreateAssetMenu(menuName = "Guide Article")]
    public class GuideArticle : UnityEngine.ScriptableObject
    {
        public string Title;
        [UnityEngine.TextArea(5, 5)]
        public string Content;
        public UnityEngine.Sprite Image;
        public UnityEngine.Video.VideoClip Video;
    }
}
