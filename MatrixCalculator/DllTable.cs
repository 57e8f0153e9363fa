/*
 * Loads plugin assemblies that contain an IButton implementation and tracks which button grid cell
 * each one occupies. DLLInfo loads the assembly and creates the instance in its constructor, and
 * it reports any failure by throwing. DLLTable holds the loaded entries and answers whether a cell
 * is taken.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PluginSet;

namespace MatrixCalculator {
	internal class DLLInfo {
		internal string classname;
		internal string fullpath;
		internal IButton ibutton;
		internal int row;
		internal int col;

		internal DLLInfo(string dllpath) {
			string interfacename = typeof(IButton).FullName;

			try {
				Assembly dll = Assembly.LoadFrom(dllpath);
				bool found = false;
				// If more than one public concrete class implements IButton, each one is
				// instantiated in turn and only the last match is kept.
				foreach (var cls in dll.GetTypes()) {					
					// Specifies whether the interface is implemented with the IButton interface
					if (cls.IsClass && cls.IsPublic && !cls.IsAbstract && cls.GetInterface(interfacename) != null) {
						classname = cls.FullName;
						fullpath = dllpath;
						ibutton = (IButton)dll.CreateInstance(classname);
						found = true;
					}
				}

				// If the interface is not implemented
				if (!found) {
					throw new Exception();
				}
			}
			catch {
				// Load errors, type errors and the not-found case all reach callers as a bare
				// Exception.
				throw new Exception();
			}
		}
	}

	internal class DLLTable {
		private List<DLLInfo> dllinfo_list;

		public DLLTable() {
			dllinfo_list = new List<DLLInfo>();
		}

		public DLLInfo this[int index] {
			get { return dllinfo_list[index]; }
		}

		public int Count {
			get { return dllinfo_list.Count; }
		}

		public void Add(DLLInfo dllinfo) {
			dllinfo_list.Add(dllinfo);
		}

		public void Remove(DLLInfo dllinfo) {
			for (int i = 0; i < dllinfo_list.Count; i++) {
				if (dllinfo_list[i] == dllinfo) {
					dllinfo_list.RemoveAt(i);
					i--;
				}
			}
		}

		/// <summary>
		/// Checks if there is an IButton at the row and column of the argument
		/// </summary>
		public bool HaveAt(int Row, int Column) {
			// Column 0 and columns 6 and above always count as occupied, so placement only uses
			// columns 1 to 5.
			if (Column == 0 || Column >= 6) {
				return true;
			}

			for (int i = 0; i < dllinfo_list.Count; i++) {
				if (dllinfo_list[i].row == Row &&
				dllinfo_list[i].col == Column) {
					return true;
				}
			}
			return false;
		}
	}
}
