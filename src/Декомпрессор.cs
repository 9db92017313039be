using System;
using System.Net.Sockets;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip.Compression;

// Класс "декомпрессора", прозрачно распаковывающего MCCP
class Декомпрессор : System.IO.Stream
{
	NetworkStream networkStream         = null;
	Inflater inflater                   = null;
    /// <summary>
    /// Each state records how much of a telnet IAC sequence has been seen so far. If the next byte
    /// does not continue a compression sequence, that prefix is put back into остаток byte for
    /// byte.
    /// </summary>
    private enum Состояние
    {
        Обычное,
        Iac,
        IacWill,
        IacSb,
        IacSbCompress,
        IacSbCompressWill,
        IacSbCompress2,
        IacSbCompress2Iac,
    };
	Состояние состояние                 = Состояние.Обычное;
	int версия                          = 0;
	
	/// <summary>
	/// Holds decoded bytes not yet given to a caller. Read always drains this first, so bytes reach
	/// the caller in arrival order.
	/// </summary>
	List<byte> остаток                  = new List<byte>();
	
	// Plain bytes that came after the end of a compressed stream, read before the network.
	byte[] хвост                        = null;
	
	ulong размерНесжатыхДанных          = 0;
	ulong размерСжатыхДанных            = 0;
	ulong размерРаспакованныхДанных     = 0;
	
	public Декомпрессор(NetworkStream сетевойПоток)
	{
		networkStream = сетевойПоток;
	}
	
	public override bool CanRead  { get { return true;  } }
	public override bool CanSeek  { get { return false; } }
	public override bool CanWrite { get { return false; } }
	public override long Length   { get { throw new NotSupportedException(); } }
	public override long Position 
	{
		get { throw new NotSupportedException(); }
		set { throw new NotSupportedException(); }
	}
	
	// Перегрузки
	public override void    Flush()                                      {}
	public override long    Seek(long offset, System.IO.SeekOrigin origin) { throw new NotSupportedException(); }
	public override void    SetLength(long value)                        { throw new NotSupportedException(); }
	public override void    Write(byte[] buffer, int offset, int count)  { throw new NotSupportedException(); }
	public int Версия { get { return версия; } }
	public ulong РазмерСжатыхДанных { get { return размерСжатыхДанных; } }
	public ulong РазмерНесжатыхДанных { get { return размерНесжатыхДанных; } }
	public ulong РазмерПоступившихДанных { get { return размерСжатыхДанных + размерНесжатыхДанных; } }
	public ulong РазмерРаспакованныхДанных { get { return размерРаспакованныхДанных; } }
	
	// Распаковывает сжатые байты в остаток. Inflating goes on while it fills the whole buffer, so
	// all the input is taken. Where the compressed stream ends, compression is off again, and the
	// bytes after its end go to хвост.
	void Распаковать(byte[] сжатые, int начало, int размер, byte[] несжатые)
	{
		размерСжатыхДанных += (ulong)размер;
		inflater.SetInput(сжатые, начало, размер);
		int распаковано;
		do
		{
			распаковано = inflater.Inflate(несжатые, 0, несжатые.Length);
			размерРаспакованныхДанных += (ulong)распаковано;
			
			for(int n = 0; n < распаковано; n++)
				остаток.Add(несжатые[n]);
		}
		while (распаковано == несжатые.Length);
		
		if (inflater.IsFinished)
		{
			int длинаХвоста = inflater.RemainingInput;
			размерСжатыхДанных -= (ulong)длинаХвоста;
			if (длинаХвоста > 0)
			{
				хвост = new byte[длинаХвоста];
				Array.Copy(сжатые, начало + размер - длинаХвоста, хвост, 0, длинаХвоста);
			}
			inflater = null;
		}
	}
	
	// Чтение массива байт из потока.
	public override int Read(byte[] буфер, int смещение, int длина)
	{
		// Не пустой ли остаток?
		if (остаток.Count > 0)
		{
			// В массиве не может быть больше байт, чем длина массива.
			int размер = Math.Min(остаток.Count, длина);
			// Bytes are taken from the front, so anything that does not fit in длина stays queued
			// in order for the next call.
			for(int n = 0; n < размер; n++)
			{
				буфер[n+смещение] = остаток[0]; // Копируем
				остаток.RemoveAt(0);
			}
			return размер;
		}
	    else
		// Компрессия уже включена
		if (inflater != null)
		{
			// At most длина compressed bytes are read per call, and the inflate output buffer is
			// 200 times that size.
			byte[] сжатыйБуфер     = new byte[длина];
			byte[] несжатыйБуфер   = new byte[длина * 200];
			
			int размер = networkStream.Read(сжатыйБуфер, 0, сжатыйБуфер.Length);
			// Zero from the network means the connection closed, and it is passed on as end of
			// stream.
			if (размер == 0) return размер; 
			Распаковать(сжатыйБуфер, 0, размер, несжатыйБуфер);
			
			// The recursive call hands the unpacked bytes out through the остаток branch. If
			// inflating produced nothing, another read follows (of хвост first, where the stream ended).
			return Read(буфер, смещение, длина);
		}
		else
		{
			byte[] temp   = хвост ?? new byte[длина];

			int размер = хвост != null ? хвост.Length : networkStream.Read(temp, 0, длина);
			хвост = null;
			if (размер <= 0)
				return размер;
				
			for(int n = 0; n < размер; n++)
			{
				// Counts every raw byte, negotiation bytes included.
				размерНесжатыхДанных++;
				byte c = temp[n];
				
				// Обработка машины состояний.
				if (состояние == Состояние.Обычное && c == 0xFF)
					состояние = Состояние.Iac;
				else
				if (состояние == Состояние.Iac && c == 0xFB)
					состояние = Состояние.IacWill;
				else
				if (состояние == Состояние.IacWill && c == 0x56)
				{
					// Получили предложение mccp2 (0xFF 0xFB 0x56)
					состояние = Состояние.Обычное;
					// Version 2 is recorded before replying, so a later offer of version 1 is
					// answered with DONT.
					версия    = 2;
					// Мы подтверждаем, что это предложение IAC DO - 255, 253, 86.
					byte[] mccp2 = {255, 253, 86};
					networkStream.Write(mccp2, 0, mccp2.Length);
				}
				else
				if (состояние == Состояние.IacWill && c == 0x55)
				{
					// Получили предложение mccp1 (0xFF 0xFB 0x55)
					состояние = Состояние.Обычное;
					// Version 1 is accepted only while no version has been agreed yet.
					if (версия == 0)
					{
						версия = 1;
						// Мы подтверждаем, что это предложение IAC DO - 255, 253, 85.
						byte[] mccp1 = {255, 253, 85};
						networkStream.Write(mccp1, 0, mccp1.Length);
					}
					else
					{
						// Уже подтвердили mccp2. Посылаем "я отказываюсь от mccp1. IAC DONT - 255, 254, 85.
						byte[] mccp1 = {255, 254, 85};
						networkStream.Write(mccp1, 0, mccp1.Length);
					}
				}
				else
				if (состояние == Состояние.Iac && c == 0xFA)
				{
					// Получили подпрограмму (0xFF 0xFA)
					состояние = Состояние.IacSb;
				}
				else
				if (состояние == Состояние.IacSb && c == 0x55)
				{
					// Подпрограмма один.
					состояние = Состояние.IacSbCompress;
				}
				else
				if (состояние == Состояние.IacSb && c == 0x56)
				{
					// Подпрограмма два.
					состояние = Состояние.IacSbCompress2;
				}
				else
				// Бит WILL COMPRESS
				if (состояние == Состояние.IacSbCompress && c == 0xFB)
				{
					// The version 1 start marker is IAC SB 85 WILL SE, and the version 2 marker is
					// IAC SB 86 IAC SE. Both end in SE (0xF0).
					состояние = Состояние.IacSbCompressWill;
				}
				else
				// IAC перед SE
				if (состояние == Состояние.IacSbCompress2 && c == 0xFF)
				{
					состояние = Состояние.IacSbCompress2Iac;
				}
				else
				if (c == 0xF0 && (состояние == Состояние.IacSbCompress2Iac || состояние == Состояние.IacSbCompressWill))
				{
					// Да, мы закончили без пути назад.
					состояние = Состояние.Обычное;
					// Инфлентное соединение.
					inflater = new Inflater();
					// The bytes after SE in this read are already compressed: the new inflater
					// takes them first.
					Распаковать(temp, n + 1, размер - n - 1, new byte[длина * 200]);
					// Every later Read goes through decompression until the compressed stream ends.
					// Restarting Read takes that path.
					return Read(буфер, смещение, длина);
				}
				else
				// Если мы достигли этого пункта, то мы по-прежнему находимся в обычном режиме.
				if (состояние == Состояние.Iac)
				{
					// The prefix did not match. The consumed bytes are put back unchanged, so
					// other telnet commands still reach the caller.
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(c);
				}
				else
				if (состояние == Состояние.IacWill)
				{
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(0xfb); остаток.Add(c);
				}
				else
				if (состояние == Состояние.IacSb)
				{
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(0xfa); остаток.Add(c);
				}
				else
				if (состояние == Состояние.IacSbCompress)
				{
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(0xfa); остаток.Add(0x55); остаток.Add(c);
				}
				else
				if (состояние == Состояние.IacSbCompress2)
				{
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(0xfa); остаток.Add(0x56); остаток.Add(c);
				}
				else
				if (состояние == Состояние.IacSbCompressWill)
				{
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(0xfa); остаток.Add(0x55); остаток.Add(0xfb); остаток.Add(c);
				}
				else
				if (состояние == Состояние.IacSbCompress2Iac)
				{
					состояние = Состояние.Обычное;
					остаток.Add(0xff); остаток.Add(0xfa); остаток.Add(0x56); остаток.Add(0xff); остаток.Add(c);
				}
				else
					остаток.Add(c);
			}
			
			// Recursing instead of returning keeps zero reserved for a closed connection, even
			// when every byte went into a pending sequence.
			return Read(буфер, смещение, длина);
		}
	}
}
