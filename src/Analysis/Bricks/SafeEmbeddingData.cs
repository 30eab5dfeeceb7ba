/*
 * Stores the Targets of two float images in the First and Second fields of an EdgeLink.
 */
namespace Analysis.Bricks
{
	public class SafeEmbeddingData:SafeData<EdgeLink>
	{
		public SafeEmbeddingData( SafeFloatImage emb1, SafeFloatImage emb2 )
		{
			Target = new EdgeLink 
						{ 
							First = emb1.Target, 
							Second = emb2.Target, 
						};
		}
	}
}
