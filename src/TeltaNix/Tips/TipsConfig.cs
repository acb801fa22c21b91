/*
 * Plain struct of four strings and a flag; unset fields are null and false.
 */
namespace TeltaNix.Tips
{
    public struct TipsConfig
    {
        public string title;
        public string tips;
        public string confirm;
        public string cancel;
        public bool showCancelButton;
    }
}
