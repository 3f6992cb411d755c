namespace BRIVETEC
{
	/// <summary>
	/// 光学検査結果の値を出力するための構造体。最終出力ファイルに出力する値に変換して出力
	/// </summary>
	public struct ContamiOutputValues
	{
		/// <summary>
		///調整前検査結果異物混入値
		/// </summary>
		public int[] preAdjust;

		/// <summary>
		///確認後検査結果異物混入値
		/// </summary>
		public int[] final;

		/// <summary>
		/// 光学検査結果異物混入値(LSB)
		/// </summary>
		public int[] calcContami;

		/// <summary>
		/// 調整後光学検査結果異物混入値(LSB)
		/// </summary>
		public int[] checkContami;

		/// <summary>
		/// Allocates all four arrays with the same length. A default-constructed struct leaves them
		/// null, and copies of the struct share the same arrays.
		/// </summary>
		public ContamiOutputValues(int size)
		{
			preAdjust = new int[size];
			final = new int[size];
			calcContami = new int[size];
			checkContami = new int[size];
		}
	}

	/// <summary>
	/// 光学検査結果の値を出力するための構造体。最終出力ファイルに出力する値に変換して出力
	/// </summary>
	public struct ContamiValues
	{
		/// <summary>
		///低流量のLSB
		/// </summary>
		public ContamiOutputValues Low;

		/// <summary>
		/// 高流量のLSB
		/// </summary>
		public ContamiOutputValues High;
		
		/// <summary>
		/// Low and High get separate arrays of equal size.
		/// </summary>
		public ContamiValues(int size)
		{
			Low = new ContamiOutputValues(size);
			High = new ContamiOutputValues(size);
		}
	}

}
