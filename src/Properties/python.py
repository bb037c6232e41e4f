# -*- coding: utf-8 -*-
# sys.argv[1]：URL编码的变量JSON，过长时是保存它的临时文件路径
import json
import os
import sys
from urllib.parse import unquote_plus

arg = sys.argv[1]
if os.path.isfile(arg):
    with open(arg, encoding="utf-8") as f:
        arg = f.read()
variables = json.loads(unquote_plus(arg))

# ==== 在这里编写代码，用 variables["变量名"] 读写变量 ====

# 打印变量的JSON，写回流程变量
print(json.dumps(variables))
