// Stand-in for the application server, which can't be had here: it serves IKNmRarieWCF over
// net.tcp (.NET Message Framing with no security, binary session encoding) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using KNmRarieBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor
    {
        const string Ns = "http://kactus";
        static readonly Type[] Conocidos = { typeof(object[]) };
        static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IKNmRarieWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        TcpListener listener;
        readonly List<TcpClient> clientes = new List<TcpClient>();
        internal SqliteConnection Db;
        internal string Usuario, Clave;
        // How long each reply is held after its operation ran, so a caller can time out.
        public TimeSpan Demora;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start(int port, string usuario, string clave)
        {
            Usuario = usuario;
            Clave = clave;
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            Sesion.Ejecutar(Db, "create table salidas(programa, fecha)");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        // Closes the listener and resets every open connection, as a server that went down does.
        public void Stop()
        {
            listener.Stop();
            lock (clientes)
                foreach (TcpClient c in clientes)
                {
                    c.LingerState = new LingerOption(true, 0);
                    c.Close();
                }
            Db.Close();
        }

        void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    lock (clientes)
                        clientes.Add(cliente);
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        // Reads the framing records of one connection and answers each sized envelope.
        void Atender(TcpClient cliente)
        {
            Sesion sesion = new Sesion(this);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (cliente)
                {
                    Stream s = cliente.GetStream();
                    while (true)
                    {
                        switch (s.ReadByte())
                        {
                            case 0x00: Leer(s, 2); break;
                            case 0x01: case 0x03: Leer(s, 1); break;
                            case 0x02: Leer(s, LeerTamano(s)); break;
                            case 0x0C: s.WriteByte(0x0B); break;
                            case 0x06:
                                Message pedido = encoder.ReadMessage(new ArraySegment<byte>(Leer(s, LeerTamano(s))), buffers);
                                ArraySegment<byte> salida = encoder.WriteMessage(Responder(sesion, pedido), int.MaxValue, buffers);
                                s.WriteByte(0x06);
                                for (uint n = (uint)salida.Count; ; n >>= 7)
                                {
                                    s.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                    if (n < 0x80) break;
                                }
                                s.Write(salida.Array, salida.Offset, salida.Count);
                                break;
                            case 0x07: s.WriteByte(0x07); return;
                            default: return;
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (clientes)
                    clientes.Remove(cliente);
            }
        }

        static int LeerTamano(Stream s)
        {
            int tamano = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = s.ReadByte();
                if (b < 0) throw new IOException("conexión cerrada");
                tamano |= (b & 0x7F) << shift;
                if (b < 0x80) return tamano;
            }
        }

        static byte[] Leer(Stream s, int n)
        {
            byte[] datos = new byte[n];
            s.ReadExactly(datos, 0, n);
            return datos;
        }

        // Calls the operation whose Action the request carries, on this connection's session.
        Message Responder(Sesion sesion, Message pedido)
        {
            MessageVersion version = pedido.Version;
            Message respuesta;
            try
            {
                MethodInfo metodo = Operaciones[pedido.Headers.Action];
                if (metodo.Name != "ProgramLogin" && !sesion.Conectado)
                    throw new FaultException("La sesión no ha iniciado: ingrese con ProgramLogin");
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] args = new object[parametros.Length];
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                bool vacio = lector.IsEmptyElement;
                lector.ReadStartElement(metodo.Name, Ns);
                foreach (ParameterInfo p in parametros)
                    if (!p.IsOut && !vacio)
                        args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
                object resultado;
                lock (Db)
                    resultado = metodo.Invoke(sesion, args);
                Thread.Sleep(Demora);

                XDocument cuerpo = new XDocument();
                using (XmlWriter w = cuerpo.CreateWriter())
                {
                    w.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(w, resultado);
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                        Serializador(p.ParameterType, p.Name).WriteObject(w, args[p.Position]);
                    w.WriteEndElement();
                }
                string accion = metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
                respuesta = Message.CreateMessage(version, accion, cuerpo.CreateReader());
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException)
                    ex = ex.InnerException;
                respuesta = Message.CreateMessage(version, new FaultCode("Receiver"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, Conocidos);
        }
    }
}
