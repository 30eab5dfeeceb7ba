/*
 * Forms a tree of Classifier2 stages that labels a window. Inner nodes route the window toward the
 * child whose stage scores highest, and the leaf reached supplies the integer label that Find
 * returns. A node is a leaf when its child list is null. Trees are built from a ClassifiedFrame
 * through Fill, or grown with AddClassifier, which turns a cascade's stages into a chain. Copy
 * construction and Fill duplicate the subtree, while GetInitialInfo hands out the live parts.
 * UpdateRectPos must reach every stage before Find is used on a new image size.
 */
using System.Collections.Generic;
using Gardalor;
using System.Linq;
using System.Drawing;

public class ClassifierNode : IFillable<ClassifiedFrame>
{
  private Classifier2 _classifier;
  private List<ClassifierNode> next;
  /// <summary>
  /// Label returned when Find reaches this node as a leaf; -1 until set.
  /// </summary>
  private int nextID = -1;
  public TrainingSettings WindowSize = new TrainingSettings();

  public ClassifierNode() { }

  public ClassifierNode(ClassifiedFrame a)
  {
    Fill(a);
  }

  public ClassifierNode(ClassifierNode t)
  {
    // WindowSize is assigned as-is, while the stage and every child are rebuilt, so the copy's
    // tree can change without touching the source.
    WindowSize = t.WindowSize;
    _classifier = t._classifier == null ? null : new Classifier2(t._classifier);
    nextID = t.nextID;
    if (t.next == null)
    {
      next = null;
      return;
    }
    next = new List<ClassifierNode>(t.next.Count);
    foreach (var n in t.next)
    {
      next.Add(new ClassifierNode(n));
    }
  }

  /// <summary>
  /// Следующие элементы дерева
  /// </summary>
  public List<ClassifierNode> Children => next;

  /// <summary>
  /// Получить классификационное значение
  /// </summary>
  /// <param name="acc"> Изображение для классификации </param>
  /// <param name="i"> x координата окна </param>
  /// <param name="j"> y координата окна</param>
  /// <param name="scale"> масштаб </param>
  /// <param name="score"> Классификационное знанчение </param>
  /// <param name="classifiers"> оконные классификаторы, выдавшие положительный ответ</param>
  public int Find(IFrameProcessor acc, int i, int j, double scale, ref double score, List<LayerStack> classifiers)
  {
    // score is added to, not set, so callers should pass 0. Every child of an inner node must hold
    // a stage, and every inner node must have at least one child; otherwise the dereferences below
    // throw.
    var count = 0;
    var me = this;
    while (!me.IsLeaf)
    {
      if (me.HasClassifier)
      {
        if (me._classifier.IsObject(acc, i, j, scale, out var s1,
          classifiers) < 0)
        {
          return -1;
        }
        score = score + s1;
      }
      // Every child is scored, and classifiers collects positive features from all of them, not
      // only from the winner. Ties go to the earlier child, because only a strictly higher score
      // replaces the best.
      var max = double.MinValue;
      ClassifierNode nextClassifier = null;
      // Рассматриваем все следующие классификаторы
      foreach (var tree in me.Children)
      {
        tree._classifier.IsObject(acc, i, j, scale, out var s, classifiers);//получаем классификационное значение
        if (s > max)
        {
          max = s;
          nextClassifier = tree;
        }
      }
      // Only the best child's own threshold is checked here, and a score equal to it still passes.
      if (max < nextClassifier._classifier.Threshold)
      {
        return -1;
      }
      score = score + max;
      count++;
      me = nextClassifier;
    }
    // Averages over the number of levels descended: best scores 3 and 5 with no own stages give 8
    // / 2 = 4. Called on a leaf, count stays 0 and this double division yields NaN or infinity
    // instead of throwing.
    score = score / count;
    return me.nextID;
  }

  public void UpdateRectPos(IFrameProcessor acc)
  {
    if (_classifier != null)
    {
      _classifier.UpdateRectPos(acc);
    }
    if (next == null)
    {
      return;
    }
    foreach (var treeElem in next)
    {
      treeElem.UpdateRectPos(acc);
    }
  }

  public bool HasClassifier => _classifier != null;
  
  public bool IsLeaf => next == null;

  /// <summary>
  /// Collects labels depth-first, left to right. Each leaf contributes its label, so duplicates are
  /// possible.
  /// </summary>
  public List<int> CollectLeafLabels()
  {
    if (IsLeaf)
    {
      return new List<int>() { nextID };
    }
    var result = new List<int>();
    foreach (var treeElem in next)
    {
      result.AddRange(treeElem.CollectLeafLabels());
    }
    return result;
  }

  /// <summary>
  /// Sets the same threshold on every stage in this subtree, replacing per-stage values.
  /// </summary>
  public void StagePrune(double threshold)
  {
    if (_classifier != null)
    {
      _classifier.Threshold = threshold;
    }
    if (IsLeaf)
    {
      return;
    }
    foreach (var treeElem in next)
    {
      treeElem.StagePrune(threshold);
    }
  }

  /// <summary>
  /// Удаляет ветви, лист которых имеет индекс из списка allowedClassifierIndices
  /// </summary>
  /// <returns>возвращает true, если нужно удалить этот элемент целиком, false в другом случае</returns>
  public bool TryDelete(List<int> allowedClassifierIndices)
  {
    if (IsLeaf)
    {
      return allowedClassifierIndices.Contains(nextID);
    }
    bool hasToBeDeleted = true;
    // Walks backwards so that RemoveAt does not shift children not yet visited.
    for (var index = next.Count - 1; index >= 0; index--)
    {
      if(next[index].TryDelete(allowedClassifierIndices))
      {
        next.RemoveAt(index);
      }
      else
      {
        hasToBeDeleted = false;
      }
    }
    // True only when every child was removed, which also holds for an empty child list; the caller
    // then removes this node.
    return hasToBeDeleted;
  }

  /// <summary>
  /// Добавляет сильные классификаторы в результирующий классификатор
  /// </summary>
  public void AddClassifier(CascadeClassifier info, int nextID)
  {
    var count = info.Stages.Count;
    List<ClassifierNode> result = null;
    // Built from the last stage to the first: the last stage becomes a leaf, and each earlier
    // stage gets the chain built so far as its only child. Stages are shared, not copied. Every
    // node in the chain gets nextID, though Find returns only the leaf's. At least one stage is
    // needed, or result stays null.
    for (var i = count - 1; i >= 0; i--)
    {
      var classifier = new ClassifierNode
      {
        _classifier = info.Stages[i],
        next = result,
        nextID = nextID,
      };
      result = new List<ClassifierNode>(){classifier};
    }
    if (this.next != null)
    {
      // The new chain goes before existing branches, so it is scored first and wins ties in Find.
      result.AddRange(this.next);
    }
    this.next = result;
  }

  public void Fill(ClassifiedFrame initialInfo)
  {
    // Background is copied and each child is rebuilt, so the node does not share these parts with
    // initialInfo.
    _classifier = initialInfo.Background == null ? null : new Classifier2(initialInfo.Background);
    nextID = initialInfo.ObjectCount;
    WindowSize = initialInfo.Image == null ? new TrainingSettings() : new TrainingSettings(initialInfo.Image);
    if (initialInfo.Objects == null)
    {
      next = null;
      return;
    }
    next = new List<ClassifierNode>(initialInfo.Objects.Count);
    foreach (var n in initialInfo.Objects)
    {
      next.Add(new ClassifierNode(n));
    }
  }

  /// <summary>
  /// Returns the node's own stage, child list and settings without copying, so changes to the
  /// result affect this tree. Passing the result to Fill gives a new node with its own copies.
  /// </summary>
  public ClassifiedFrame GetInitialInfo() => new ClassifiedFrame
  {
    ObjectCount = nextID,
    Background = _classifier,
    Objects = next,
    Image = WindowSize
  };
}
