/*
 * Builds the calculator's buttons from plugins. On load it tries every file in the application
 * directory, and the add button loads one more file chosen by the user. DLLTableAddedHandler
 * registers each plugin, connects it to both operand viewers and the result view, and places its
 * button in the first free grid cell.
 */
using MatrixView;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MatrixCalculator {
	/// <summary>
	/// MainWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class MainWindow : Window {
		private DLLTable dllTable = new DLLTable();

		public MainWindow() {
			InitializeComponent();
		}

		private void btIbuttonAdd_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.DefaultExt = "dll";

			DLLInfo dll;

			if (dialog.ShowDialog() != true) {
				return;
			}

			try {
				dll = new DLLInfo(dialog.FileName);
			}
			catch {
				return;
			}
			DLLTableAddedHandler(dll);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);
			// Files that are not usable plugins throw from the DLLInfo constructor and are
			// skipped.
			for (int i = 0; i < files.Length; i++) {
				try {
					DLLInfo dllinfo = new DLLInfo(files[i]);
					DLLTableAddedHandler(dllinfo);
				}
				catch {
					continue;
				}
			}
		}

		/// <summary>
		/// DLLInfo 클래스의 인스턴스를 DLLTable에 추가하는 메서드
		/// 자동으로 배치된 버튼의 행과 열 정보를 추가함
		/// </summary>
		private void DLLTableAddedHandler(DLLInfo dll) {
			dllTable.Add(dll);
			gButton.Children.Add(dll.ibutton.button);
			dll.ibutton.ope1 = viewer1;
			dll.ibutton.ope2 = viewer2;
			dll.ibutton.rslt = result;
			// Grid에서 비어있는 버튼을 찾아서 ibutton을 할당
			bool placed = false;
			// Scans row by row, left to right from column 1. For example, if cells (0,1) to (0,5)
			// are taken, the button lands at (1,1). If no cell is free, the button keeps row 0 and
			// column 0.
			for (int i = 0; i < gButton.RowDefinitions.Count; i++) {
				for (int j = 1; j < gButton.ColumnDefinitions.Count; j++) {
					if (!dllTable.HaveAt(i, j)) {
						Grid.SetColumn(dll.ibutton.button, j);
						Grid.SetRow(dll.ibutton.button, i);
						dll.row = i;
						dll.col = j;
						placed = true;
						break;
					}
				}
				if (placed) {
					break;
				}
			}
		}
	}
}
