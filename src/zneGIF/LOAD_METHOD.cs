/*
 * Holds LOAD_METHOD, three ways of loading frames, numbered 0 to 2.
 */
namespace zneGIF
{
    public enum LOAD_METHOD
    {
        NO_FRAME_AT_FIRST ,
        ONE_FRAME_AT_FIRST ,
        ALL_FRAME_AT_FIRST ,
    }
}
