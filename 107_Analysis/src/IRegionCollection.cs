/*
 * Manages a collection of classifier cascades. Items can be added with or without a cluster
 * number, removed, transferred onto a new cascade (optionally with a map index), read first or by
 * index, and counted. One item can be marked current, and intersection can be tested, optionally
 * within a Rectangle.
 */
using System.Drawing;

public interface IRegionCollection
{
	void Shift(int skipShiftO, int y);

	void Add(ClassifierCascade px, int cluster);

	void Add(ClassifierCascade px);

	void Remove(ClassifierCascade px);

	void Transfer(ClassifierCascade px, ClassifierCascade newPx, int mapIx);

	void Transfer(ClassifierCascade px, ClassifierCascade newPx);

	ClassifierCascade GetFirst();

	int GetCount();

	ClassifierCascade GetAt(int objIx);

	void SetCurrent(ClassifierCascade px);

	bool Intersects(ClassifierCascade px);

	bool IntersectsWithin(ClassifierCascade px, Rectangle bounds);
}
