/// <summary>
/// The lines that Соединение received from the server, one read at a time.
/// </summary>
delegate void ДелегатСобытияПолучениеДанных(params Строка[] строки);
