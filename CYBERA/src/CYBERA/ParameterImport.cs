namespace CYBERA;

public class ParameterImport
{
    /// <summary>
    /// Result of comparing the two sides; the field is not initialised here, so it starts at the
    /// enum's default.
    /// </summary>
    public ParImpCompare parImpCompState;
    public int devParAdr;               // Адрес из устройства
    public int impParAdr;               // Адрес из файла 
    public int devParIdx;               // Индекс для этого параметра в устройстве 
    public int impParIdx;               // Индекс для этого параметра в файле 
    public DType devDataType;           // Тип данных из устройства
    public DType impDataType;           // Тип данных из файла
    public ushort devAccessRights;      // Права доступа
    public ushort impAccessRights;      // Права доступа
    public bool devDefaultImport;       // Значения сбрасываются на import из устройства
    public bool impDefaultImport;       // Значения сбрасываются на import из файла 
    public bool devGrpHeader;           // Устройство это заголовок группы
    public bool impGrpHeader;           // Файл это заголовок группы
    /// <summary>
    /// Names and values start as empty strings rather than null.
    /// </summary>
    public string devParName = "";      // Имя параметра из устройства
    public string impParName = "";      // Имя параметра из файла
    public string devParValue = "";     // Значение параметра из устройства
    public string impParValue = "";     // Значение параметра из файла
}
