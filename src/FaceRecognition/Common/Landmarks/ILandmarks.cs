using System.Drawing;

namespace FaceRecognition.Common.Landmarks
{
	/// <summary>
	/// Контейнер пяти ключевых точек лица
	/// </summary>
	public interface ILandmarks
	{
		/// <summary>
		/// Левый глаз
		/// </summary>
        PointF LeftEye { get; }
		
		/// <summary>
		/// Правый глаз
		/// </summary>
        PointF RightEye { get; }
		
		/// <summary>
		/// Нос
		/// </summary>
		PointF Nose { get; }
		
		/// <summary>
		/// Левый угол рта
		/// </summary>
		PointF LeftMouthEdge { get; }
		
		/// <summary>
		/// Правый угол рта
		/// </summary>
		PointF RightMouthEdge { get; }
	}
}
