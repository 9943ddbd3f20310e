/*
 * Holds one cinema episode's metadata in public fields and copies them field by field through
 * ICloneable.
 */
namespace TabTale
{
	using System;
	
	public class CinemaEpisodeData : ICloneable
	{
		public string id;
		public string name;
		public int index;
		public string videoId;
		public string previewImage;
		public string thumbnail;
		public string videoUri;
		public bool coomingSoon;
		public DateTime lastDateAsNewVideo;

		public CinemaEpisodeData()
		{
		}

		public object Clone()
		{
			// Callers must cast the object result back; every field is copied here, so any field
			// added later must also be listed here.
			return new CinemaEpisodeData
			{
				id = id,
				name = name,
				index = index,
				videoId = videoId,
				previewImage = previewImage,
				thumbnail = thumbnail,
				videoUri = videoUri,
				coomingSoon = coomingSoon,
				lastDateAsNewVideo = lastDateAsNewVideo
			};
		}
		
		public override string ToString()
		{
			// Only id and name appear in the output.
			return string.Format ("[CinemaEpisodeData: Id={0}, Name={1}]", id, name);
		}
	}
}
