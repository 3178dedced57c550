// The desktop client's part, without COM: dotnet run --project example -- <host> <port> <user>
using System;
using KNmRevldBD;

using (var server = new KNmRevld())
{
    server.Set_Appserver(args[0], args[1]);
    int login = server.ProgramLogin(new object[] { args[2] }, out object datosIngreso, out string error);
    Console.WriteLine($"ProgramLogin: {login} {Text(datosIngreso)} {error}");

    object owner = null;
    server.AS_ApplyUpdates("clientes", new object[] { "Ana", "Luis" }, 0, out int errores, ref owner);
    Console.WriteLine($"AS_ApplyUpdates: {errores} errores");
    object parametros = DBNull.Value;
    // Count -1 asks for every record of the provider. Params starts as DBNull.Value and, as the
    // tests show, comes back as an empty string.
    object registros = server.AS_GetRecords("clientes", -1, out int cuantos, 0, "", ref parametros, ref owner);
    Console.WriteLine($"AS_GetRecords: {cuantos} {Text(registros)}");

    Console.WriteLine($"BuscarFechaServidor: {server.BuscarFechaServidor()}");
    server.Procesar(new object[] { "nomina" }, out object proceso, out error);
    Console.WriteLine($"Procesar: {Text(proceso)}");
    // Progreso takes what Procesar put out, the array holding the process number, as its input.
    int avance = server.Progreso(proceso, out object estado, out error);
    Console.WriteLine($"Progreso: {avance} {Text(estado)} {error}");
}

static string Text(object value)
{
    // Arrays print nested in braces, so {"Ana", {1}} gives {Ana, {1}}. A null value gives null,
    // which interpolation shows as nothing.
    return value is object[] items ? "{" + string.Join(", ", Array.ConvertAll(items, Text)) + "}" : value?.ToString();
}
