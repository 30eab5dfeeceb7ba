using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// One session covers both the basic and the expert face modules. Basic faces are ExternalPerson
/// records, while expert faces are ExternalItem records. Paging takes a start index and a count, so
/// a caller can read everything by first getting the total from the matching Count method and then
/// stepping startIndex from zero by count. For example, a total of 250 in pages of 100 means calls
/// at 0, 100 and 200. Updates take the object returned by the matching Find method, while deletes
/// take only the face Id. The session is disposable, so calls made after Dispose should not be
/// expected to work.
/// </summary>
internal interface IModuleSession : IDisposable
{

    /// <summary>
    /// Метод получения общего количества лиц из внешней системы
    /// </summary>
    Task<Int32> CountBasicFacesAsync();

    /// <summary>
    /// Метод получения диапазона лиц из внешней системы
    /// </summary>
    /// <param name="startIndex">Начальный индекс</param>
    /// <param name="count">Количество лиц</param>
    Task<IEnumerable<ExternalPerson>> GetBasicFacesPageAsync(Int32 startIndex, Int32 count);

    /// <summary>
    /// Метод получения данных о лице из внешней системы.
    /// </summary>
    /// <param name="name">Имя лица</param>
    Task<ExternalPersonWithGroups> FindBasicFaceByNameAsync(String name);

    /// <summary>
    /// Метод добавления и сохранения лица в базу данных внешней системы.
    /// </summary>
    /// <param name="face">Лицо, полученное
    /// при помощи метода FindBasicFaceByNameAsync(String name)</param>
    Task AddBasicFaceAsync(ExternalPersonWithGroups face);

    /// <summary>
    /// Метод обновления и сохранения лица в базу данных внешней системы.
    /// </summary>
    /// <param name="face">Лицо, полученное
    /// при помощи метода FindBasicFaceByNameAsync(String name)</param>
    Task UpdateBasicFaceAsync(ExternalPersonWithGroups face);

    /// <summary>
    /// Метод удаления и сохранения лица из базы данных внешней системы.
    /// </summary>
    /// <param name="id">Идентификатор (Id) лица</param>
    Task DeleteBasicFaceAsync(Guid id);

    /// <summary>
    /// Метод получения общего количества лиц расширенного модуля из внешней системы
    /// </summary>
    Task<Int32> CountExpertFacesAsync();


    /// <summary>
    /// Метод получения диапазона лиц расширенного модуля из внешней системы
    /// </summary>
    /// <param name="startIndex">Начальный индекс</param>
    /// <param name="count">Количество лиц</param>
    Task<IEnumerable<ExternalItem>> GetExpertFacesPageAsync(Int32 startIndex, Int32 count);

    /// <summary>
    /// Метод получения информации о конкретном лице расширенного модуля
    /// </summary>
    /// <param name="name">Имя лица</param>
    Task<ColoredExternalItem> FindExpertFaceByNameAsync(String name);

    /// <summary>
    /// Метод создания лица расширенного модуля.
    /// </summary>
    /// <param name="name">Имя лица</param>
    Task<ColoredExternalItem> CreateExpertFaceAsync(String name = null);

    /// <summary>
    /// Метод добавления и сохранения лица расширенного модуля в базу данных внешней системы.
    /// </summary>
    /// <param name="face">Лицо, полученное
    /// при помощи метода FindExpertFaceByNameAsync(String name)</param>
    Task AddExpertFaceAsync(ColoredExternalItem face);
    
    /// <summary>
    /// Метод обновления и сохранения лица расширенного модуля в базу данных внешней системы.
    /// </summary>
    /// <param name="face">Лицо, полученное
    /// при помощи метода FindExpertFaceByNameAsync(String name)</param>
    Task UpdateExpertFaceAsync(ColoredExternalItem face);

    /// <summary>
    /// Метод удаления и сохранения лица расширенного модуля из базы данных внешней системы.
    /// </summary>
    /// <param name="id">Идентификатор (Id) лица</param>
    Task DeleteExpertFaceAsync(Guid id);
}
