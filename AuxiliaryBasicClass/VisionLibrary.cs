/*
 * Exposes one shared Vision instance, created when the class is first used.
 */
namespace DrariRia
{
    public class VisionLibrary
    {
        public VisionLibrary()
        {

        }

        public static Vision vision=new Vision();
    }
}
