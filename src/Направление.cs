/// <summary>
/// Представляет направления, в котором может ориентироваться игрок
/// </summary>
struct Направление
{
	// Направление. По умолчанию - нет.
	private byte значение;
	
	public static Направление Нет;
	public static Направление Север;
	public static Направление Юг;
	public static Направление Запад;
	public static Направление Восток;
	public static Направление Верх;
	public static Направление Низ;
	
	/// <summary>
	/// Нет has the value 0, the default for byte, so an unset Направление equals Нет.
	/// </summary>
	static Направление()
	{
		Нет.значение   = 0;
		Север.значение = 1;
		Юг.значение    = 2;
		Запад.значение = 3;
		Восток.значение= 4;
		Верх.значение  = 5;
		Низ.значение   = 6;
	}
	
	public override string ToString()
	{
		// These letters are the route file format that Маршрут.Загрузить parses. Нет gives "", so
		// it leaves no trace when saved.
		if      (значение == Север.значение)  return "n";
		else if (значение == Юг.значение)     return "s";
		else if (значение == Запад.значение)  return "w";
		else if (значение == Восток.значение) return "e";
		else if (значение == Верх.значение)   return "u";
		else if (значение == Низ.значение)    return "d";
		else                                  return "";
	}
	
	/// <summary>
	/// Реверсировать
	/// Возвращает перевернутое направление.
	/// К примеру, для "Север" вернет "Юг", для "Верх" - "Низ".
	/// Для "Нет" будет возвращен "Нет".
	/// </summary>
	public Направление Реверсировать()
	{
		// Each direction maps to its opposite, which undoes a step.
		if (значение == Север.значение)  return Юг;
		else if (значение == Юг.значение)     return Север;
		else if (значение == Запад.значение)  return Восток;
		else if (значение == Восток.значение) return Запад;
		else if (значение == Верх.значение)   return Низ;
		else if (значение == Низ.значение)    return Верх;
		else                                  return Нет;
	}
}
