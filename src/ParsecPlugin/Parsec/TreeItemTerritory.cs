using System;
using System.Collections.Generic;
using ParsecService;

namespace ParsecPlugin.Parsec
{
  /// <summary>
  ///   Вершина древовидной стурктуры.
  /// </summary>
  internal class TreeItemTerritory
  {
    #region Fields

    private readonly Guid territoryId;
    private readonly string territoryName;
    private readonly TerritoryTypes territoryType;

    /// <summary>
    /// Starts empty because the constructor adds nothing. Children are added by the caller through
    /// the returned list.
    /// </summary>
    private readonly List<TreeItemTerritory> children =
      new List<TreeItemTerritory>();

    #endregion

    #region Constructors

    /// <summary>
    ///   Создает экземпляр класса <see cref="TreeItemTerritory" />.
    /// </summary>
    /// <param name="territory"> Территория. </param>
    public TreeItemTerritory(ParsecService.Territory territory)
    {
      territoryId = territory.ID;
      territoryName = territory.NAME;
      // The service value is cast straight to TerritoryTypes, so a number outside the enum passes
      // through unchecked.
      territoryType = (TerritoryTypes) territory.TYPE;
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Id территории.
    /// </summary>
    public Guid Id => territoryId;

    /// <summary>
    ///   Имя территории.
    /// </summary>
    public string Name => territoryName;

    /// <summary>
    ///   Тип территории.
    /// </summary>
    public TerritoryTypes Type => territoryType;

    /// <summary>
    ///   Список наследников вершины.
    /// </summary>
    public List<TreeItemTerritory> Children => children;

    #endregion
  }
}
