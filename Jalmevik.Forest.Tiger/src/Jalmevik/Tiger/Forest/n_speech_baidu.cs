/*
 * A subclass of n_speech that overrides nothing, so all of its speech methods do nothing.
 */
using System.Media;

namespace Jalmevik.Tiger.Forest
{
    public class n_speech_baidu : n_speech
    {
    }
}
