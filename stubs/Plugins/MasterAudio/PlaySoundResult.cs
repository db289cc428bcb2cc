// Stands in for Dark Tonic's PlaySoundResult, the variation that a MasterAudio call plays.
namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation;
    }
}
